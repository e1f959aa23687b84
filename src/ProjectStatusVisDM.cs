/*
 * Holds one project's status and display flags for UI binding, using SetProperty from BindableBase
 * to raise change notification. The three Show_ setters also set the shared
 * MainModule.DMsyncAvailable flag and write a debug log line. Show_statusdash depends on
 * Show_opsdash: clearing ops dash also clears status dash, and status dash cannot be stored as
 * true while ops dash is false. ProjectDeleteList is separate and pairs a project id and name with
 * a delete flag.
 */
using RiMAP.Common;

namespace RiMAP
{
    public class ProjectStatusVisDM : BindableBase
    {
        private bool _show_searcher;
        private bool _show_opsdash;
        private bool _show_statusdash;
        private bool _enable_searcher;

        public long ObjectId { get; set; }
        public string local_IsAvailable { get; set; }
        public string local_IsUpToDate { get; set; }

        public string portal_InFS { get; set; }
        public string portal_InFS_Text { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsUpToDate { get; set; }
        public string project_name { get; set; }

        public string project_path { get; set; }
        public string dataset_name { get; set; }

        public string numOfTrajectories { get; set; }
        public string numOfRecords { get; set; }
        public string project_type { get; set; }
        public string GlobalId { get; set; }
        public System.Guid GuidGlobalId { get; set; }

        public bool Show_searcher
        {
            get { return _show_searcher; }
            set
            {
                SetProperty(ref _show_searcher, value, nameof(Show_searcher));
                // The sync flag is set on every assignment, even when SetProperty finds the value
                // unchanged.
                MainModule.DMsyncAvailable = true;
                MainModule.Log.Debug(">>>>>>>>>>>><<<<<<<<<<< _show_searcher was changed to: " + _show_searcher.ToString());
            }
        }
        public bool Show_opsdash
        {
            get { return _show_opsdash; }
            set
            {
                SetProperty(ref _show_opsdash, value, nameof(Show_opsdash));

                // Clearing ops dash goes through the Show_statusdash setter, which stores false
                // and sets the sync flag again.
                if (_show_opsdash == false)
                {
                    Show_statusdash = false;
                }

                MainModule.DMsyncAvailable = true;
                MainModule.Log.Debug(">>>>>>>>>>>>########## _show_opsdash was changed to: " + _show_opsdash.ToString());

            }
        }
        public bool Show_statusdash
        {
            get { return _show_statusdash; }
            set
            {
                MainModule.Log.Debug(">>>>>>>>>>>>>>>_show_statusdash was selected");

                MainModule.DMsyncAvailable = true;

                // While Show_opsdash is false, any assignment stores false. For example, setting
                // true with ops dash off leaves it false. The sync flag is set before this check,
                // so it is set even when nothing changes.
                if (Show_opsdash == false)
                {
                    SetProperty(ref _show_statusdash, false, nameof(Show_statusdash));
                }
                else
                {
                    SetProperty(ref _show_statusdash, value, nameof(Show_statusdash));
                }

            }
        }
        public bool enable_searcher
        {
            get { return _enable_searcher; }
            set
            {
                // Unlike the Show_ setters, this notifies without touching the sync flag.
                SetProperty(ref _enable_searcher, value, nameof(enable_searcher));
            }
        }
        /// <summary>
        /// Plain auto-properties raise no change notification.
        /// </summary>
        public bool enable_opsdash { get; set; }
        public bool enable_statusdash { get; set; }

    }
    public class ProjectDeleteList
    {
        public int object_ID { get; set; }
        public string project_name { get; set; }
        public bool delete_proj { get; set; }
    }
}
