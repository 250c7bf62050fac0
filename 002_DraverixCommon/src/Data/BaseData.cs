/*
 * Empty serializable root class, extended by GenericData below.
 */
using System;

namespace Draverix.Common.Data
{
    [Serializable]
    public class BaseData
    {
        public BaseData()
        {
        }
    }
}
