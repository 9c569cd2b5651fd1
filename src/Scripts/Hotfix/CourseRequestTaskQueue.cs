/*
 * Exposes one shared queue for CourseRequestTask items, created on first access to Instance and
 * reused after that.
 */
namespace Scripts.Hotfix {
    public class CourseRequestTaskQueue : RequestTaskQueue<CourseRequestTask> {
        private static CourseRequestTaskQueue _instance;

        public static CourseRequestTaskQueue Instance {
            get {
                if (_instance == null) {
                    _instance = new CourseRequestTaskQueue();
                }
                return _instance;
            }
        }
    }
}
