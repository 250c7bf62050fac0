/*
 * Provider whose GetService<T> always throws, so every lookup of a service type registered to it
 * fails.
 */
using System;

namespace Draverix.Common.Data
{
    public class WCFServiceProvider : ITNIServiceProvider
    {
        #region ITNIServiceProvider Members

        public T GetService<T>() where T : class
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
