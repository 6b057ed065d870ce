/*
 * Immediate-mode IMGUI helpers built on UnityEngine.GUILayout, meant to be called from OnGUI on
 * every frame. The two ComboBox methods draw a title, the current choice and a toggle button, plus
 * a scrolling list of item buttons while expanded. They keep no state of their own: the caller
 * stores the returned index, the expanded flag and the scroll position, and passes them back on
 * each frame. Format wraps string.Format with optional float shortening and rich-text tag
 * stripping. Label draws text tinted with a temporary GUI.color.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;


namespace Cyrotor.Unity.UI
{
    public class GUILayout
    {
        #region Public methods

        /// <summary>
        /// Both the button showing the current value and the narrow arrow button toggle isExpanded.
        /// A click on a list item sets the index and collapses the list. An index outside
        /// itemNames, such as -1, shows an empty button. While collapsed, the call returns
        /// selectedIndex unchanged.
        /// </summary>
        public static int ComboBox(int selectedIndex, string title, string[] itemNames, ref bool isExpanded, ref Vector2 scrollPosition, float boxHeight, params GUILayoutOption[] options)
        {
            string selectedValue = selectedIndex >= 0 && selectedIndex < itemNames.Length ? itemNames[selectedIndex] : string.Empty;

            UnityEngine.GUILayout.BeginVertical(options);

            UnityEngine.GUILayout.BeginHorizontal();
            UnityEngine.GUILayout.Label(title, UnityEngine.GUILayout.ExpandWidth(false));
            bool buttonPressed = UnityEngine.GUILayout.Button(selectedValue, UnityEngine.GUILayout.ExpandWidth(true));
            buttonPressed |= UnityEngine.GUILayout.Button(isExpanded ? "<" : "V", UnityEngine.GUILayout.Width(28));
            if (buttonPressed)
            {
                isExpanded = !isExpanded;
            }
            UnityEngine.GUILayout.EndHorizontal();

            if (isExpanded)
            {
                // BeginScrollView returns the updated offset, which is written back through the
                // ref so that scrolling persists across frames.
                scrollPosition = UnityEngine.GUILayout.BeginScrollView(scrollPosition, UnityEngine.GUILayout.Height(boxHeight));

                for (int i = 0; i < itemNames.Length; i++)
                {
                    string picklistItem = itemNames[i];
                    if (UnityEngine.GUILayout.Button(picklistItem))
                    {
                        selectedIndex = i;
                        isExpanded = false;
                    }
                }

                UnityEngine.GUILayout.EndScrollView();
            }

            UnityEngine.GUILayout.EndVertical();

            return selectedIndex;
        }

        /// <summary>
        /// Generic variant: each item is shown as "(index) ToString()", so item 2 with the text
        /// "Tank" reads "(2) Tank". The current value is drawn as a non-clickable Box, so only the
        /// arrow toggles the list. An extra "X" button collapses the list and returns -1, which
        /// clears the selection.
        /// </summary>
        public static int ComboBox<T>(int selectedIndex, string title, IList<T> itemNames, ref bool isExpanded, ref Vector2 scrollPosition, float boxHeight, params GUILayoutOption[] options)
        {
            string selectedValue = selectedIndex >= 0 && selectedIndex < itemNames.Count ? string.Format("({0}) {1}", selectedIndex, itemNames[selectedIndex].ToString()) : string.Empty;

            UnityEngine.GUILayout.BeginVertical(options);

            UnityEngine.GUILayout.BeginHorizontal();
            UnityEngine.GUILayout.Label(title, UnityEngine.GUILayout.ExpandWidth(false));
            UnityEngine.GUILayout.Box(selectedValue, UnityEngine.GUILayout.ExpandWidth(true));
            bool buttonPressed = UnityEngine.GUILayout.Button(isExpanded ? "<" : "V", UnityEngine.GUILayout.Width(28));
            if (buttonPressed)
            {
                isExpanded = !isExpanded;
            }
            if (UnityEngine.GUILayout.Button("X", UnityEngine.GUILayout.Width(28)))
            {
                isExpanded = false;
                selectedIndex = -1;
            }
            UnityEngine.GUILayout.EndHorizontal();

            if (isExpanded)
            {
                scrollPosition = UnityEngine.GUILayout.BeginScrollView(scrollPosition, UnityEngine.GUILayout.Height(boxHeight));

                for (int i = 0; i < itemNames.Count; i++)
                {
                    string picklistItem = string.Format("({0}) {1}", i, itemNames[i].ToString());
                    if (UnityEngine.GUILayout.Button(picklistItem))
                    {
                        selectedIndex = i;
                        isExpanded = false;
                    }
                }

                UnityEngine.GUILayout.EndScrollView();
            }

            UnityEngine.GUILayout.EndVertical();

            return selectedIndex;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Shorthand for Format with neither tag stripping nor float formatting.
        /// </summary>
        public static string Format(string content, params object[] parameters)
        {
            return Format(false, false, content, parameters);
        }

        public static string Format(bool unfancyContent, string content, params object[] parameters)
        {
            return Format(unfancyContent, false, content, parameters);
        }

        /// <summary>
        /// When formatFloat is set, the float entries in parameters are replaced in place, before
        /// string.Format runs. A float whose magnitude is below 1000 becomes fixed-point with two
        /// decimals (3.14159f gives "3.14"), and anything larger uses exponential notation. If the
        /// caller passed an array explicitly, that array is modified. With unfancyContent,
        /// rich-text tags are removed afterwards, so "&lt;b&gt;{0}&lt;/b&gt;" with 5 gives "5".
        /// </summary>
        public static string Format(bool unfancyContent, bool formatFloat, string content, params object[] parameters)
        {
            if ((null != parameters) && formatFloat)
            {
                for (int i = 0; i < parameters.Length; ++i)
                {
                    if (parameters[i] is float)
                    {
                        float value = (float)parameters[i];
                        parameters[i] = (Mathf.Abs(value) < 1000f) ? value.ToString("F2") : value.ToString("e"); 
                    }
                }
            }

            content = string.Format(content, parameters);

            if (unfancyContent)
            {
                content = GUILayout.UnfancyRegex.Replace(content, string.Empty);
            }

            return content;
        }

        public static void Label(string text, Color color, params GUILayoutOption[] options)
        {
            // GUI.color is global IMGUI state, so it is restored after the label to keep the tint
            // off later controls.
            Color originalColor = GUI.color;
            GUI.color = color;
            UnityEngine.GUILayout.Label(text, options);
            GUI.color = originalColor;
        }

        public static void Label(string text, Color color, GUIStyle style, params GUILayoutOption[] options)
        {
            Color originalColor = GUI.color;
            GUI.color = color;
            UnityEngine.GUILayout.Label(text, style, options);
            GUI.color = originalColor;
        }

        #endregion

        #region Static properties

        /// <summary>
        /// The regex is built on first use and then cached in the static field. It matches a
        /// '&lt;', one or more lowercase letters, digits, '/' or '=', and then '&gt;', so
        /// "&lt;color=red&gt;" and "&lt;/b&gt;" match but "&lt;B&gt;" does not.
        /// </summary>
        private static Regex UnfancyRegex
        {
            get
            {
                if (null == GUILayout.unfancyRegex)
                {
                    GUILayout.unfancyRegex = new Regex(@"(<[/=a-z0-9]+>)");
                }

                return GUILayout.unfancyRegex;
            }
        }

        #endregion

        #region Static fields

        private static Regex unfancyRegex = null;

        #endregion
    }
}
