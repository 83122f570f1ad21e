/*
 * Builds Enterprise Library value access objects from property metadata only: each property
 * becomes a PropertyMappedValidatorValueAccess keyed by its name, while fields and methods raise
 * NotSupportedException.
 */
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Ralsanix.Common.ErrorProvider
{
    internal class PropertyMappedValidatorValueAccessBuilder : MemberValueAccessBuilder
    {
        protected override ValueAccess DoGetFieldValueAccess(FieldInfo fieldInfo)
        {
            throw new System.NotSupportedException();
        }

        protected override ValueAccess DoGetMethodValueAccess(MethodInfo methodInfo)
        {
            throw new System.NotSupportedException();
        }

        protected override ValueAccess DoGetPropertyValueAccess(PropertyInfo propertyInfo)
        {
            return new PropertyMappedValidatorValueAccess(propertyInfo.Name);
        }
    }
}
