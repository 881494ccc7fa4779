using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VSGKit
{
    /// <summary>
    /// Validates the activation of the installed products with the activation service. A product
    /// counts as activated only when the service says so: a failed request, a missing key or a
    /// missing result leaves it unvalidated.
    /// </summary>
    public class VSGActivationManager
    {
        /// <summary>
        /// The value under each component key of the user's authorization keys that holds the
        /// serial code of the product the component belongs to.
        /// </summary>
        public const string SerialCodeValueName = "SerialCode";

        /// <summary>
        /// Component id to serial code, read from the user's authorization keys (the later
        /// product's keys win).
        /// </summary>
        public static Dictionary<string, string> InstalledComponents()
        {
            var components = new Dictionary<string, string>();
            foreach (var subpath in PathResource.RegistryPath.AllUserAuthorizationSubpaths)
            {
                using var key = Registry.CurrentUser.OpenSubKey(subpath);
                if (key == null)
                {
                    continue;
                }
                foreach (var componentId in key.GetSubKeyNames())
                {
                    using var componentKey = key.OpenSubKey(componentId);
                    if (componentKey?.GetValue(SerialCodeValueName) is string serialCode && !string.IsNullOrEmpty(serialCode))
                    {
                        components[componentId] = serialCode;
                    }
                }
            }
            return components;
        }

        /// <summary>
        /// Sends the installed products to the activation service and returns the components it
        /// did not validate.
        /// </summary>
        public List<string> ValidateInstalledProducts()
        {
            var param = VSGActivationValidation.BuildValidationParam(InstalledComponents(), VCSHardware.MacAddress());
            if (param.Products.Count == 0)
            {
                return new List<string>();
            }
            var result = VCSActivationAPI.Shared().SendValidateRequest(param);
            return VSGActivationValidation.UnvalidatedComponents(param, result, DateTime.Now);
        }

        /// <summary>
        /// Asks the user to activate when any installed product is not validated; true when all
        /// are.
        /// </summary>
        public bool ExecuteValidation(Window owner)
        {
            var unvalidated = ValidateInstalledProducts();
            if (unvalidated.Count == 0)
            {
                return true;
            }
            Logger.Print("not activated: " + string.Join(",", unvalidated));
            if (owner != null)
            {
                MessageBoxDeliverer.GeneralInformation(owner, Resources.MsgBox_Activate_Products);
            }
            else
            {
                MessageBoxDeliverer.GeneralInformation(Resources.MsgBox_Activate_Products);
            }
            return false;
        }
    }
}
