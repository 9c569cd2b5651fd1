/*
 * Adapts an image find-the-error question to BaseFindErrorContent. The constructor puts a
 * FindError "ContentContainer" under the given component at its size and builds an ImageFindError
 * on it, wiring its result and completion callbacks into the base class's handlers. SetConfig
 * converts the info asynchronously and then initializes the question, the progress data and the
 * zoom controls. The other overrides forward to the ImageFindError.
 */
using FairyGUI;
using FSTask = VeryFS.Utilities.Async.FSTask;


using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;



namespace Scripts.Hotfix

{

    public class ImageFindErrorContent : BaseFindErrorContent

    {

        public const string TAG = "[ImageFindErrorContent]";

        private ImageFindError _imageFindError = null;



        public ImageFindErrorContent(GComponent com) : base(com)

        {
            GComponent tempCompoment = com;



            GComponent compoment = UIPackage.CreateObject("FindError", "ContentContainer").asCom;

            compoment.size = tempCompoment.size;

            tempCompoment.AddChild(compoment);

            // Index 0 places the container behind every existing child of com.
            tempCompoment.SetChildIndex(compoment, 0);



            _questionFindError = new ImageFindError(compoment);

            // Holds a typed reference to the same object stored in the base field, for the
            // image-only calls.
            _imageFindError = _questionFindError as ImageFindError;

            _questionFindError.OnResult = HandleDetectResult;

            // PopupFindErrorMediator later assigns OnComplete on _questionFindError directly,
            // which replaces this lambda.
            _questionFindError.OnComplete = () => OnComplete?.Invoke();

        }



        public override async FSTask SetConfig(FindErrorMortonInfo info)

        {

            // The conversion is awaited so that Init receives finished data. Progress data and
            // zoom visibility are set only after Init.
            var data = await FindErrorDataAdapter.Convert(info);

            _imageFindError.Init(data);

            InitProcessData(info.totalErrorCount);

            SetZoomVisible(true);

        }



        public override void Dispose()

        {
            _imageFindError.UnInit();
            SetZoomVisible(false);
            controllerCom?.Dispose();
        }



        public override void RenderAnswer()

        {

            _imageFindError.ShowRemainingErrors();

        }



        public override void ZoomIn()

        {

            _imageFindError.ZoomIn();

        }



        public override void ZoomOut()

        {

            _imageFindError.ZoomOut();

        }



        public override void ZoomReset()

        {

            _imageFindError.ZoomReset();

        }



        public override void CorrectAll()

        {

        }

    }

}
