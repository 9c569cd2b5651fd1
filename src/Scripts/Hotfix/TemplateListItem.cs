namespace Scripts.Hotfix
{
    /// <summary>An entry of a subject's template list (see <see cref="SubjectData.GetTemplateList"/>).</summary>
    public class TemplateListItem
    {
        public TemplateListItem(CourseTemplate courseTemplate)
        {
            CourseTemplate = courseTemplate;
        }

        public CourseTemplate CourseTemplate { get; }
    }
}
