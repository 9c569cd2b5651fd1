/*
 * Declares the player facade, which extends IBTListener. It holds a stage of named elements,
 * drives the scene lifecycle through PrepareEndScene, EndScene and OnSceneInit, and looks up
 * questions, examinations and the learning proxy.
 */
using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Player
{
    public interface IPlayer : IBTListener
    {
        void AddElementToStage(StageElement element);
        /// <summary>
        /// showError defaults to true.
        /// </summary>
        StageElement GetElementFromStage(string name, bool showError = true);
        EventDispatcher EventDispatcher { get; }
        int CurrentSceneId { get; }
        PrepareEndSceneStatus PrepareEndSceneStatus { get; set; }
        Config.Course Course { get; }
        VideoPlayerStreaming VideoPlayerStreaming { get; }

        void PrepareEndScene(Config.Scene scene);
        void EndScene(int sceneId);
        Question GetQuestion(int id);
        Examination GetExamination(string key);
        ILearningProxy GetLearningProxy();
        bool IsInShareNode();
        void OnSceneInit(int sceneId);
    }
}
