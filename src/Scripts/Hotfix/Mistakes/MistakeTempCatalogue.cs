using System.Collections.Generic;
using Question = Dravilix.Morton3D.Player.Question;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A course (template) of the mistakes book's catalogue with its levels, as the unit picker
    /// shows it.
    /// </summary>
    public class MistakeTempCatalogue
    {
        public int id;
        public int templateId;
        public string templateName;
        public int subjectId;
        /// <summary>The course's levels, in order.</summary>
        public List<LevelCatalogue> levelCatalogues = new List<LevelCatalogue>();
        /// <summary>The course's children in the catalogue tree (its levels).</summary>
        public List<LevelCatalogue> childCatalogue = new List<LevelCatalogue>();

        public MistakeTempCatalogue()
        {
        }

        public MistakeTempCatalogue(int id)
        {
            this.id = id;
        }

        /// <summary>The unit (by UUID) that the catalogue entry groups mistakes under.</summary>
        public string unitUUID;
        /// <summary>The entry's place in the catalogue, ascending.</summary>
        public int catalogOrder;
        /// <summary>The cached mistakes that belong to the entry, in question id order once
        /// sorted.</summary>
        public List<Question> questions = new List<Question>();

        /// <summary>A catalogue entry of the question service's mistakes catalogue.</summary>
        public MistakeTempCatalogue(ReadQuestExaminationSubject info)
        {
            id = info.id;
            templateName = info.name;
            subjectId = info.subjectId;
            unitUUID = info.unitUUID;
            catalogOrder = info.catalogOrder;
        }

        /// <summary>Empties the entry's mistakes before they are gathered again.</summary>
        public void InitFilterData()
        {
            questions.Clear();
        }

        /// <summary>Adds a mistake to the entry, once.</summary>
        public void AddQuestion(Question question)
        {
            if (question != null && !questions.Contains(question))
            {
                questions.Add(question);
            }
        }

        /// <summary>Orders the entry's mistakes by question id.</summary>
        public void SortQuestions()
        {
            questions.Sort((a, b) => a.id.CompareTo(b.id));
        }
    }
}
