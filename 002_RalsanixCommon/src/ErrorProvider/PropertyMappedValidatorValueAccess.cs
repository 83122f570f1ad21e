/*
 * Supplies Enterprise Library validation with the value for one stored property name. When the
 * source is an EnterpriseValidationRule whose PropertyName matches that name, GetValue returns
 * whatever the rule's own GetValue yields. Any other name produces false and a localized failure
 * message read from the ErrorProviderResources resources.
 * PropertyMappedValidatorValueAccessBuilder creates the instances, and Key exposes the property
 * name.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Ralsanix.Common.ErrorProvider
{
    internal class PropertyMappedValidatorValueAccess : ValueAccess
    {
        private readonly string propertyName;
        public PropertyMappedValidatorValueAccess(string propertyName)
        {
            this.propertyName = propertyName;
        }

        public override bool GetValue(object source, out object value, out string valueAccessFailureMessage)
        {
            value = null;
            ResourceManager resourceManager = new ResourceManager("Ralsanix.Common.ErrorProvider.ErrorProviderResources", Assembly.GetExecutingAssembly());
            EnterpriseValidationRule enterpriseValidationRule = source as EnterpriseValidationRule;
            if (propertyName.Equals(enterpriseValidationRule.PropertyName))
            {
                return enterpriseValidationRule.GetValue(out value, out valueAccessFailureMessage);
            }

            try
            {
                // The resource text is used as a format string with the property name; if
                // formatting throws, the raw resource text becomes the message instead.
                valueAccessFailureMessage = string.Format(CultureInfo.CurrentUICulture, resourceManager.GetString("errMsg_NonMappedProperty"), propertyName);
            }
            catch (Exception)
            {
                valueAccessFailureMessage = resourceManager.GetString("errMsg_NonMappedProperty");
            }

            return false;
        }

        public override string Key
        {
            get { return propertyName; }
        }
    }
}
