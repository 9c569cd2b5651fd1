/*
 * Wraps one URL as a SCRATCH3D answer: AnswerType gives the base class the type, BuildAnswerData
 * wraps the URL in a one-element JSON array, and ToHomework returns the bare URL.
 */
using Dravilix.Morton3D.Player;
using LitJson;

namespace Scripts.Hotfix
{
public class CreationMortonAnswer:BaseQuestionAnswer
{
    public new const string ANSWER_TYPE = "SCRATCH3D";

    protected override string AnswerType
    {
        get { return ANSWER_TYPE;}
    }

    private string _url;

    public CreationMortonAnswer(string url)
    {
        _captureUrl = "";
        _url = url;
        _isRight = 2;
        _questionType = ANSWER_TYPE;
    }

    protected override JsonData BuildAnswerData()
    {
        var jdAnswer = new JsonData();
        // Forced to Array so even a single URL is serialized as a JSON list.
        jdAnswer.SetJsonType(JsonType.Array);
        jdAnswer.Add(_url);
        return jdAnswer;
    }

    public override string ToHomework()
    {
        var strAnswer = "";
        strAnswer = _url;
        return strAnswer;
    }
}
}
