/*
 * A wizard page that builds its content on demand through a supplied factory and either keeps or
 * discards that content when the wizard leaves it. GetContent creates the content on the first
 * call after construction or after Close, and attaches the page's flow control to it on every
 * call, so AttachFlowControl must come before GetContent. Hide closes the content only when
 * caching is Off; with On, the same content instance comes back on the next visit. The three
 * Validate methods always allow the move unless a subclass overrides them.
 */
using System;

namespace Pelbenor.WizardHelper
{
    public class DefaultPage : IPage
    {
        private readonly Switch _contentCashing;
        private IFlowControl _flowControl;
        private IPageContent _content;
        private readonly Func<IPageContent> _contentCreator;

        public int Index { get; set; }

        public string Name { get; }

        public string Description { get; }

        /// <summary>
        /// An empty or whitespace name or description throws ArgumentNullException, as does a null
        /// factory; caching is Off unless asked for.
        /// </summary>
        public DefaultPage(string name, string description, Func<IPageContent> contentCreator, Switch contentCashing = Switch.Off)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }
            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentNullException("description");
            }
            if (contentCreator == null)
            {
                throw new ArgumentNullException("contentCreator");
            }
            Name = name;
            Description = description;
            _contentCreator = contentCreator;
            _contentCashing = contentCashing;
        }

        public void AttachFlowControl(IFlowControl flowControl)
        {
            _flowControl = flowControl;
        }

        public virtual IPageContent GetContent()
        {
            if (_content == null)
            {
                _content = _contentCreator();
            }
            // This runs on every call, not only on creation, so cached content picks up the flow
            // control attached most recently.
            _content.AttachFlowControl(_flowControl);
            return _content;
        }
        public virtual void Hide()
        {
            if (_contentCashing == Switch.Off)
            {
                Close();
            }
        }

        public virtual void Close()
        {
            _content?.Close();
            _content = null;
        }

        public virtual bool ValidateClose()
        {
            return true;
        }

        public virtual bool ValidateMoveNext()
        {
            return true;
        }

        public virtual bool ValidateMovePrevious()
        {
            return true;
        }
    }
}
