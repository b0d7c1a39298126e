/*
 * A wizard whose pages are not known in advance. Each time it needs a page, it raises RequestPage
 * with an index, and the subscriber supplies the page and says whether it is the last. RequestPage
 * must be subscribed before Show, which fetches the start page, renders it and blocks in the
 * view's modal Show. Pages moved past are kept on a stack so going back reuses them. Pages left by
 * going back are kept only so Close can close them, and moving forward again requests a fresh
 * page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Pelbenor.WizardHelper
{
    public class WizardFlowHandler : IFlow, IFlowControl
    {
        protected readonly IWizardView _wizardView;
        protected readonly FlowLabels _flowLabels;

        public event EventHandler<RequestPageEventArgs> RequestPage;

        public bool IsCompleted { get; protected set; }

        /// <summary>
        /// Holds the pages behind the current one, most recent on top. It holds fewer pages than
        /// the index when the flow started past index 0.
        /// </summary>
        private Stack<IPage> _prevPages = new Stack<IPage>();
        private IPage _currentPage;
        private int _currentPageIndex;
        private int _startPageIndex;
        private bool _isCurrentPageLastPage;
        private List<IPage> _leftPages = new List<IPage>();

        protected WizardFlowHandler() { }

        public WizardFlowHandler(IWizardView wizardView, FlowLabels flowLabels)
        {
            if (wizardView == null)
            {
                throw new ArgumentNullException("wizardView");
            }
            _wizardView = wizardView;
            _wizardView.AttachFlow(this);
            _flowLabels = flowLabels;
            _wizardView.MovePreviousLabel = _flowLabels.MovePreviousLabel;
            _wizardView.MoveNextLabel = _flowLabels.MoveNextLabel;
            _startPageIndex = 0;
            _currentPage = null;
        }

        /// <summary>
        /// Call this before Show. The index goes as-is to the first RequestPage, and Previous stays
        /// enabled while the index is above 0.
        /// </summary>
        public void SetStartPageIndex(int index)
        {
            _startPageIndex = index;
        }
        public bool Show(IWin32Window owner)
        {
            using (_wizardView)
            {
                _currentPage = OnRequestNextPage(_startPageIndex, out var isLastPage);
                _currentPageIndex = _startPageIndex;
                _isCurrentPageLastPage = isLastPage;
                showCurrentPage();
                _wizardView.Show(owner);
                return IsCompleted;
            }
        }

        public bool MoveNext()
        {
            if (_isCurrentPageLastPage)
            {
                return true;
            }

            if (_currentPage != null && !_currentPage.ValidateMoveNext())
            {
                return false;
            }

            // A null page from the subscriber cancels the move. The current page stays shown, and
            // the index advances only once a page arrives.
            var nextPage = OnRequestNextPage(_currentPageIndex + 1, out var isLastPage);
            if (nextPage == null)
            {
                return false;
            }
            _currentPage.Hide();
            _currentPageIndex++;
            _prevPages.Push(_currentPage);
            _currentPage = nextPage;
            _isCurrentPageLastPage = isLastPage;
            showCurrentPage();
            return true;
        }

        private IPage OnRequestNextPage(int requestIndex, out bool isLastPage)
        {
            isLastPage = false;
            // Without a subscriber every request throws, so Show fails before the view opens.
            if (RequestPage == null)
            {
                throw new Exception("RequestPage event is not subscribed");
            }
            var e = new RequestPageEventArgs();
            e.Index = requestIndex;
            RequestPage(this, e);
            isLastPage = e.IsLastPage;
            // Every returned page gets this handler as its flow control, so a page returned again
            // is linked again.
            e.Page?.AttachFlowControl(this);
            return e.Page;
        }

        public bool MovePrevious()
        {
            if (_currentPageIndex == 0)
            {
                return true;
            }

            if (!_currentPage.ValidateMovePrevious())
            {
                return false;
            }
            _currentPage.Hide();
            _leftPages.Add(_currentPage);
            // With an empty stack, as after starting at index 3, going back requests index 2 from
            // the subscriber, and a null result throws. Otherwise the stacked page is reused; it
            // was moved past, so it cannot be the last page.
            if (_prevPages.Count == 0)
            {
                var prevPage = OnRequestNextPage(_currentPageIndex - 1, out var isLastPage);
                if (prevPage == null)
                {
                    throw new Exception("Failed to get prevous page");
                }
                _currentPage = prevPage;
                _isCurrentPageLastPage = isLastPage;
            }
            else
            {
                _currentPage = _prevPages.Pop();
                _isCurrentPageLastPage = false;
            }

            _currentPageIndex--;
            showCurrentPage();
            return true;
        }

        /// <summary>
        /// Completion means the current page was marked last. The current page, pages on the back
        /// stack and pages left by going back are closed here, each once.
        /// </summary>
        public bool Close()
        {
            if (!_currentPage.ValidateClose())
            {
                return false;
            }
            // The HashSet merges the three sources, because a page the subscriber returns more
            // than once can sit on both the stack and the left list.
            var pagesToClose = new HashSet<IPage>(_prevPages);
            pagesToClose.Add(_currentPage);
            pagesToClose.UnionWith(_leftPages);
            foreach (var page in pagesToClose)
            {
                page.Close();
            }
            _wizardView.Close();
            IsCompleted = _isCurrentPageLastPage;
            return true;
        }

        public bool MovePreviousEnabled
        {
            set
            {
                // A request to enable Previous is ignored at index 0; a request to disable always
                // goes through.
                _wizardView.MovePreviousEnabled = _currentPageIndex > 0 ? value : false;
            }
        }

        public bool MoveNextEnabled
        {
            set
            {
                _wizardView.MoveNextEnabled = !_isCurrentPageLastPage ? value : false;
            }
        }
        public bool CloseEnabled
        {
            set
            {
                _wizardView.CloseEnabled = value;
            }
        }

        /// <summary>
        /// This has no effect here, because the page order comes only from the indexes passed to
        /// RequestPage.
        /// </summary>
        public void SelectPreviousPage(string pageName)
        {

        }

        public void SelectNextPage(string pageName)
        {

        }

        protected void showCurrentPage()
        {
            // The last-page flag comes from the subscriber, not from looking ahead. Next is
            // disabled, and Close shows the complete label, only on a page marked last.
            _wizardView.CloseLabel = _isCurrentPageLastPage ? _flowLabels.CompleteLabel : _flowLabels.CancelLabel;
            _wizardView.MovePreviousEnabled = _currentPageIndex > 0;
            _wizardView.MoveNextEnabled = !_isCurrentPageLastPage;
            _wizardView.UpdatePage(_currentPage.Description, _currentPage.GetContent());
        }

        public void SuspendFlow()
        {
            MoveNextEnabled = false;
            MovePreviousEnabled = false;
            CloseEnabled = false;
        }

        public void ResumeFlow()
        {
            MoveNextEnabled = true;
            MovePreviousEnabled = true;
            CloseEnabled = true;
        }
    }

    /// <summary>
    /// The handler sets Index. The subscriber sets Page, or leaves it null to refuse, and sets
    /// IsLastPage, which is false unless set.
    /// </summary>
    public class RequestPageEventArgs : EventArgs
    {
        public int Index { get; set; }
        public bool IsLastPage { get; set; }
        public IPage Page { get; set; }
    }
}
