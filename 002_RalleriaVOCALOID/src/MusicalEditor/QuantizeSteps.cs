using System;
using System.Collections.Generic;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// The quantize stepping rules of the musical editor (next, previous and triplet toggle),
    /// kept apart from <see cref="ChangeQuantizeCommand"/> so they run without the view model.
    /// </summary>
    public static class QuantizeSteps
    {
        /// <summary>
        /// Order matters: Next and Previous walk this list by index, so it must run from coarsest
        /// to finest and end with Off.
        /// </summary>
        private static readonly List<QuantizeTypeEnum> quantizeList = [
            QuantizeTypeEnum.One,
            QuantizeTypeEnum.Half,
            QuantizeTypeEnum.Quarter,
            QuantizeTypeEnum.Eighth,
            QuantizeTypeEnum.Sixteenth,
            QuantizeTypeEnum.ThirtySecond,
            QuantizeTypeEnum.SixtyFourth,
            QuantizeTypeEnum.Off,
        ];
        /// <summary>
        /// Kept in the same coarse-to-fine order as quantizeList so that stepping through triplets
        /// matches stepping through straight values.
        /// </summary>
        private static readonly List<QuantizeTypeEnum> tripletList = [
            QuantizeTypeEnum.Half_Triplet,
            QuantizeTypeEnum.Quarter_Triplet,
            QuantizeTypeEnum.Eighth_Triplet,
            QuantizeTypeEnum.Sixteenth_Triplet,
            QuantizeTypeEnum.ThirtySecond_Triplet,
            QuantizeTypeEnum.SixtyFourth_Triplet,
        ];

        //----------------
        // トリプレットか
        //----------------
        public static bool IsTriplet(QuantizeTypeEnum type)
        {
            return tripletList.Contains(type);
        }

        public static QuantizeTypeEnum Next(QuantizeTypeEnum current)
        {
            var index = quantizeList.IndexOf(current);
            if (index != -1)
            {
                // Clamped at the end of the list, so Next from Off stays Off.
                return quantizeList[Math.Min(index + 1, quantizeList.Count - 1)];
            }
            var tripletIndex = tripletList.IndexOf(current);
            if (tripletIndex != -1)
            {
                var nextTripletIndex = tripletIndex + 1;
                // Stepping past the finest triplet goes to Off rather than wrapping or crossing
                // into the straight list.
                return nextTripletIndex == tripletList.Count ? QuantizeTypeEnum.Off : tripletList[nextTripletIndex];
            }
            // Values found in neither list are returned unchanged.
            return current;
        }

        public static QuantizeTypeEnum Previous(QuantizeTypeEnum current)
        {
            var index = quantizeList.IndexOf(current);
            if (index != -1)
            {
                // Clamped at index 0, so Previous from One stays One.
                return quantizeList[Math.Max(index - 1, 0)];
            }
            var tripletIndex = tripletList.IndexOf(current);
            if (tripletIndex != -1)
            {
                // Stepping back from the coarsest triplet leaves the triplet list and lands on
                // One.
                return tripletIndex == 0 ? QuantizeTypeEnum.One : tripletList[tripletIndex - 1];
            }
            return current;
        }

        public static QuantizeTypeEnum ToggleTriplet(QuantizeTypeEnum current)
        {
            // Off has no triplet form, so toggling leaves it unchanged.
            if (current is QuantizeTypeEnum.Off)
            {
                return QuantizeTypeEnum.Off;
            }

            if (IsTriplet(current))
            {
                // A triplet matches the straight value whose denominator is two thirds of its own
                // (denom 3 matches 2). If none matches, the value is unchanged.
                var index = quantizeList.FindIndex(quantize => current.GetDenom() * 2 == quantize.GetDenom() * 3);
                return index != -1 ? quantizeList[index] : current;
            }
            else
            {
                if (quantizeList.Contains(current))
                {
                    // The reverse mapping: a straight value with denominator 2 matches the triplet
                    // with denominator 3. One has no triplet partner here, so it stays One.
                    var index = tripletList.FindIndex(triplet => (current.GetDenom() * 3) == (triplet.GetDenom() * 2));
                    return index != -1 ? tripletList[index] : current;
                }
            }
            return current;
        }
    }
}
