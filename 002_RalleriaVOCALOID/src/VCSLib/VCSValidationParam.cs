/*
 * Builds the JSON body {"products":[...]} by joining each product's own JSON with commas. An empty
 * list gives {"products":[]}. ToString puts each product's text on its own line, each ending in a
 * newline.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSValidationParam
    {
        public Collection<VCSValidationParamProduct> Products { get; private set; }

        public VCSValidationParam()
        {
            Products = new Collection<VCSValidationParamProduct>();
        }
        /// <summary>
        /// Stores the caller's collection itself, so later changes to it show up in the JSON and
        /// text output.
        /// </summary>
        public VCSValidationParam(Collection<VCSValidationParamProduct> products)
        {
            Products = products;
        }

        public String ToJsonString()
        {
            return "{" +
                    VCSStringExtension.DoubleQuatation("products") + ":" +
                    "[" +
                    String.Join(",", Products.Select((item) =>
                    {
                        return item.ToJsonString();
                    })) +
                    "]" +
                    "}";
        }

        public override string ToString()
        {
            String str = String.Empty;
            foreach (VCSValidationParamProduct product in Products)
            {
                str += product.ToString() + "\n";
            }
            return str;
        }
    }
}
