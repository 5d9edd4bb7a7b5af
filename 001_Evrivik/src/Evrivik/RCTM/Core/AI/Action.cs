/*
 * Abstract base for AI actions that keeps the context it works on. Start raises OnActionStarted
 * with true. End raises OnActionFinished with the protected result, which starts false; Dispose
 * releases the context.
 */
using System;

namespace Evrivik.RCTM.Core.AI
{
    public abstract class Action : IDisposable
    {
        public IActionContext actionContext;
        public bool Started
        {
            get
            {
                return started;
            }
        }
        public Action(IActionContext context)
        {
            actionContext = context;
            result = false;
        }
        public event ActionEvent OnActionStarted;
        public event ActionEvent OnActionFinished;
        protected bool result;
        protected bool started;
        #region IAction
        public virtual void Start()
        {
            started = true;
            if (OnActionStarted != null)
            {
                OnActionStarted(true);
            }
        }
        /// <summary>
        /// End does not reset started, so Started stays true after the action finishes.
        /// </summary>
        public virtual void End()
        {
            if (OnActionFinished != null)
            {
                OnActionFinished(result);
            }
        }
        #endregion
     
        #region IDisposable Support
        public virtual void Dispose()
        {
            actionContext = null;
        }
        #endregion
    }
}
