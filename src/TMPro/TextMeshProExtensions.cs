/*
 * Extension methods that switch a TextMeshProUGUI between right-to-left and left-to-right layout,
 * following the active I2 localization direction.
 */
using I2.Loc;
using UnityEngine;

namespace TMPro {
    public static class TextMeshProExtensions {
        public static void AlignMultilineRTL(this TextMeshProUGUI tmp) {
          bool isRTL = LocalizationManager.IsRight2Left;

            if (isRTL)
            {
                tmp.isRightToLeftText = true;
                tmp.alignment = TextAlignmentOptions.TopRight;
                tmp.geometrySortingOrder = VertexSortingOrder.Reverse;
                tmp.characterSpacing = 0;
                // Reverses the text itself, so calling this twice in a right-to-left language
                // restores the original order. undoMultilineRTL resets only the layout and leaves
                // reversed text as it is.
                tmp.text = ReverseText(tmp.text);
            }
            else {
                tmp.isRightToLeftText = false;
                tmp.alignment = TextAlignmentOptions.TopLeft;
                tmp.geometrySortingOrder = VertexSortingOrder.Normal;
                tmp.characterSpacing = 1;
            }
        }

        public static void undoMultilineRTL(this TextMeshProUGUI tmp)
        {
            tmp.isRightToLeftText = false;
            tmp.alignment = TextAlignmentOptions.TopLeft;
            tmp.geometrySortingOrder = VertexSortingOrder.Normal;
            tmp.characterSpacing = 1;
        }

        /// <summary>
        /// Reverses by UTF-16 index, so "abc" becomes "cba"; null or empty input is returned
        /// unchanged.
        /// </summary>
        private static string ReverseText(string source) {
            if (string.IsNullOrEmpty(source)) {
                return source;
            }

            var len = source.Length;
            var charAry = new char[len];

            for (int i = 0; i < len; i++) {
                charAry[len - 1 - i] = source[i];
            }

            return new string(charAry);
        }
    }
}
