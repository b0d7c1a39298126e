/*
 * A wizard over a fixed array of pages. It tracks the current, previous and next pages; previous
 * and next are normally the array neighbours, but a page can redirect them by name through
 * IFlowControl. The constructor numbers the pages, links them and the view to this object, and
 * starts on the first page. Show renders that page, blocks in the view's modal Show, and reports
 * whether the wizard was closed on a page with no next page.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Pelbenor.WizardHelper
{
    public class Wizard : IFlow, IFlowControl
    {
        protected readonly IWizardView _wizardView;
        protected readonly IPage[] _pages;
        protected readonly FlowLabels _flowLabels;
        protected IPage _currentPage;
        protected IPage _previousPage;
        protected IPage _nextPage;

        public bool IsCompleted { get; protected set; }

        protected Wizard() { }

        /// <summary>
        /// A null or empty array throws ArgumentNullException, and names must be unique ignoring
        /// case, so "Intro" and "intro" together throw.
        /// </summary>
        public Wizard(IWizardView wizardView, IPage[] pages, FlowLabels flowLabels)
        {
            if (wizardView == null)
            {
                throw new ArgumentNullException("wizardView");
            }
            if (pages == null || pages.Length == 0)
            {
                throw new ArgumentNullException("pages");
            }
            if (pages.Select(x => x.Name.ToLower()).ToHashSet().Count() != pages.Length)
            {
                throw new ArgumentException("Multiple pages with same name not allowed.");
            }
            _wizardView = wizardView;
            _wizardView.AttachFlow(this);
            _pages = pages;
            int index = 0;
            foreach (var page in pages)
            {
                // Index is each page's array position, and the moves use it to find neighbours.
                page.Index = index++;
                page.AttachFlowControl(this);
            }
            _flowLabels = flowLabels;
            _wizardView.MovePreviousLabel = _flowLabels.MovePreviousLabel;
            _wizardView.MoveNextLabel = _flowLabels.MoveNextLabel;
            _currentPage = _pages[0];
            _previousPage = null;
            _nextPage = _pages.Length > 1 ? _pages[1] : null;
        }

        public bool Show(IWin32Window owner)
        {
            // The view is disposed as soon as the modal Show returns, so it must not be shown
            // again.
            using (_wizardView)
            {
                showCurrentPage();
                _wizardView.Show(owner);
                return IsCompleted;
            }
        }

        public bool MoveNext()
        {
            if (_nextPage == null)
            {
                return true;
            }

            if (!_currentPage.ValidateMoveNext())
            {
                return false;
            }
            _currentPage.Hide();
            _previousPage = _currentPage;
            _currentPage = _nextPage;
            // The new next page is the array neighbour even after a SelectNextPage jump. With 4
            // pages, jumping from index 0 to 2 gives a next of index 3 and a previous of index 0.
            _nextPage = _currentPage.Index < (_pages.Length - 1) ? _pages[_currentPage.Index + 1] : null;
            showCurrentPage();
            return true;
        }

        public bool MovePrevious()
        {
            if (_previousPage == null)
            {
                return true;
            }
            if (!_currentPage.ValidateMovePrevious())
            {
                return false;
            }
            _currentPage.Hide();
            _nextPage = _currentPage;
            _currentPage = _previousPage;
            // Going back from index 2 to 0 after that jump sets previous to null and next to index
            // 2, so Next returns to the page just left rather than to index 1.
            _previousPage = _currentPage.Index > 0 ? _pages[_currentPage.Index - 1] : null;
            showCurrentPage();
            return true;
        }

        public bool Close()
        {
            if (!_currentPage.ValidateClose())
            {
                return false;
            }

            // Every page is closed, visited or not; DefaultPage does nothing for content it never
            // created.
            foreach (var page in _pages)
            {
                page.Close();
            }
            _wizardView.Close();
            // Completion is decided by position: closing on a page with no next page counts as
            // finished, and any earlier close counts as cancelled.
            IsCompleted = _nextPage == null;
            return true;
        }

        public bool MovePreviousEnabled
        {
            set
            {
                // A request to enable Previous is ignored when there is no previous page; a
                // request to disable always goes through.
                _wizardView.MovePreviousEnabled = _previousPage != null ? value : false;
            }
        }

        public bool MoveNextEnabled
        {
            set
            {
                _wizardView.MoveNextEnabled = _nextPage != null ? value : false;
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
        /// Names match ignoring case, and the target must come strictly before the current page or
        /// this throws. Only the previous reference changes; MovePrevious applies it.
        /// </summary>
        public void SelectPreviousPage(string pageName)
        {
            if (pageName.ToLower() == _currentPage.Name.ToLower())
            {
                throw new InvalidOperationException("Cannot set previous page to same as current page.");
            }
            var page = _pages.Where(x => x.Name.ToLower() == pageName.ToLower()).FirstOrDefault();
            if (page == null)
            {
                throw new ArgumentException($"Page name {pageName} not valid / not found.");
            }
            if (page.Index > _currentPage.Index)
            {
                throw new InvalidOperationException("Cannot set previous page to page succeeding current page.");
            }
            _previousPage = page;
        }

        /// <summary>
        /// The target must come strictly after the current page, which lets a page skip ahead.
        /// </summary>
        public void SelectNextPage(string pageName)
        {
            if (pageName.ToLower() == _currentPage.Name.ToLower())
            {
                throw new InvalidOperationException("Cannot set next page to same as current page.");
            }
            var page = _pages.Where(x => x.Name.ToLower() == pageName.ToLower()).FirstOrDefault();
            if (page == null)
            {
                throw new ArgumentException($"Page name {pageName} not valid / not found.");
            }
            if (page.Index < _currentPage.Index)
            {
                throw new InvalidOperationException("Cannot set next page to page prior to current page.");
            }
            _nextPage = page;
        }

        protected void showCurrentPage()
        {
            // The close button shows the complete label only where Close will report completion.
            _wizardView.CloseLabel = _nextPage == null ? _flowLabels.CompleteLabel : _flowLabels.CancelLabel;
            _wizardView.MovePreviousEnabled = _previousPage != null;
            _wizardView.MoveNextEnabled = _nextPage != null;
            _wizardView.UpdatePage(_currentPage.Description, _currentPage.GetContent());
        }

        /// <summary>
        /// This goes through the property setters, so ResumeFlow re-enables Previous and Next only
        /// where a neighbour exists.
        /// </summary>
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
}
