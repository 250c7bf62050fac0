/*
 * Serializable base for data objects. It declares table metadata, a flagged-field mask, a primary
 * key and a version as virtual properties. Most of these throw NotImplementedException with the
 * runtime type's name, so a derived class must override each one that callers read. IdentityPk
 * defaults to true and HasVersion to false, so a caller can test HasVersion before touching
 * Version.
 */
using System;
using NullableTypes;

namespace Draverix.Common.Data
{
    /// <summary>
    /// Class to use as ancestor for all Data Based Objects classes
    /// </summary>
    [Serializable]
    public class GenericData: BaseData
    {
        public virtual TableMetadata Metadata
        {
            get 
            {
                // GetType() returns the concrete subclass, so the message names the class that
                // lacks the override, not GenericData.
                throw new NotImplementedException("Metadata not implemented for " + this.GetType().Name);
            }
        }
        public virtual string[] FlaggedFieldNames
        {
            get
            {
                throw new NotImplementedException("FieldMask not implemented for " + this.GetType().Name);
            }
        }
        public virtual long FlaggedFieldMask
        {
            get
            {
                throw new NotImplementedException("FieldMask not implemented for " + this.GetType().Name);
            }
            // The setter throws too, so even assigning the mask fails on a class that does not
            // override it.
            set
            {
                throw new NotImplementedException("FieldMask not implemented for " + this.GetType().Name);
            }
        }

        public virtual bool IdentityPk
        {
            get
            {
                // Default is true; unlike its neighbours, this property works without an override.
                return true;
            }
        }
        

        public virtual bool IsPKSet
        {
            get
            {
                throw new NotImplementedException("IsPKSet not implemented for " + this.GetType().Name);
            }
        }
        



        public virtual NullableInt32 IdPK
        {
            get 
            {
                throw new NotImplementedException("Get_IdPK not implemented for " + this.GetType().Name);
            }
            set 
            {
                throw new NotImplementedException("Set_IdPK not implemented for " + this.GetType().Name);
            }
        }

        public virtual NullableInt32 Version
        {
            get
            {
                throw new NotImplementedException("Get_IdPK not implemented for " + this.GetType().Name);
            }
            set
            {
                throw new NotImplementedException("Set_IdPK not implemented for " + this.GetType().Name);
            }
        }

        public virtual bool HasVersion
        {
            get
            {
                // False by default, so a caller that tests it first never reaches Version, whose
                // base accessors throw.
                return false;
            }
        }

        public GenericData()
        {
        }
    }
}
