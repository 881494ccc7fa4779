using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VSGKit
{
    /// <summary>
    /// The rules of the activation validation: what is sent and what counts as activated. A
    /// component counts as activated only when the service says so.
    /// </summary>
    public static class VSGActivationValidation
    {
        /// <summary>
        /// One product per serial code with all its components, in serial code order; the
        /// placeholder serial codes of unlicensed installs ("default", "splice", "bundle") are
        /// not sent.
        /// </summary>
        public static VCSValidationParam BuildValidationParam(IReadOnlyDictionary<string, string> components, string macAddress)
        {
            var products = new Collection<VCSValidationParamProduct>();
            foreach (var group in components
                .Where(pair => !string.IsNullOrEmpty(pair.Value) && !Identifier.Component.excludeSerialCodes.Contains(pair.Value))
                .GroupBy(pair => pair.Value)
                .OrderBy(group => group.Key, StringComparer.Ordinal))
            {
                var ids = new Collection<string>(group.Select(pair => pair.Key).OrderBy(id => id, StringComparer.Ordinal).ToList());
                products.Add(new VCSValidationParamProduct(group.Key, ids, macAddress ?? string.Empty, true));
            }
            return new VCSValidationParam(products);
        }

        /// <summary>
        /// The components of the request that are not validated: all of them when the request
        /// failed or the service answered with an error, otherwise those whose result is missing,
        /// not valid, or under a time limit that has passed.
        /// </summary>
        public static List<string> UnvalidatedComponents(VCSValidationParam param, VCSValidationResponseResult result, DateTime now)
        {
            var requested = param.Products.SelectMany(product => product.ComponentIDs).ToList();
            if (result == null || result.IsFailure || result.ErrorResponse != null || result.Response == null)
            {
                return requested;
            }
            var valid = new HashSet<string>(result.Response.Products
                .Where(product => product.TimeLimit == null || product.TimeLimit.Value > now)
                .SelectMany(product => product.Results)
                .Where(r => r.Validity && r.ComponentID != null)
                .Select(r => r.ComponentID));
            return requested.Where(id => !valid.Contains(id)).ToList();
        }
    }
}
