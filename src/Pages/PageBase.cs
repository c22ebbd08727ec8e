/*
 * Gives pages a common base for keyboard accessibility groups, default navigation and exit
 * answers, and logging tagged with class and caller. Groups are named lists kept in insertion
 * order. A subclass registers a name, adds elements, then asks for the first, last or next element
 * that is visible and, unless checkEnable is false, enabled. The lookups catch and log their own
 * errors and return null. The log helpers put ClassName before the caller name, and subclasses can
 * set ClassName so entries name the concrete page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using UserCenter.Utils;
using static UserCenter.NavigationManagement;

namespace UserCenter.Pages
{
    public abstract class PageBase : Page, IPageContext
    {
        /// <summary>
        /// The keys match the entries of AccessibilityGroupNameList, and each list keeps elements in
        /// the order they were added.
        /// </summary>
        protected Dictionary<string, List<UIElement>> AccessibilityGroupDict = null;
        protected List<string> AccessibilityGroupNameList = null;

        protected string ClassName = "PageBase";

        #region Public Methods

        public PageBase()
        {
            AccessibilityGroupNameList = new List<string>();
            AccessibilityGroupDict = new Dictionary<string, List<UIElement>>();
        }

        protected void AddAccessibilityGroup(string groupName)
        {
            // A duplicate name is ignored, so an existing group keeps its elements.
            if (!AccessibilityGroupNameList.Contains(groupName))
            {
                AccessibilityGroupNameList.Add(groupName);
                AccessibilityGroupDict.Add(groupName, new List<UIElement>());
            }
        }

        protected void AddElementToAccessibilityGroup(string groupName, UIElement element)
        {
            try
            {
                // An unregistered group name throws KeyNotFoundException here. The exception is
                // logged and the element is dropped.
                AccessibilityGroupDict[groupName].Add(element);
            }
            catch (Exception ex)
            {
                this.WriteExceptionLog(ex);
            }
        }

        protected UIElement GetFirstVisibleElement(string groupName, bool checkEnable = true)
        {
            UIElement firstElement = null;

            try
            {
                // Scans from the front and stops at the first match. It returns null when the
                // group is empty, has no match or does not exist.
                foreach (var uiElement in AccessibilityGroupDict[groupName])
                {
                    if (uiElement.Visibility == Visibility.Visible && (!checkEnable || uiElement.IsEnabled))
                    {
                        firstElement = uiElement;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteExceptionLog(ex);
            }

            return firstElement;
        }

        protected UIElement GetLastVisibleElement(string groupName, bool checkEnable = true)
        {
            UIElement lastElement = null;

            try
            {
                var list = AccessibilityGroupDict[groupName];
                // Walks backwards so the match closest to the end wins, and it returns null when
                // nothing matches.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].Visibility == Visibility.Visible && (!checkEnable || list[i].IsEnabled))
                    {
                        lastElement = list[i];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteExceptionLog(ex);
            }

            return lastElement;
        }

        protected UIElement GetNextVisibleElement(string groupName, UIElement current, bool checkEnable = true)
        {
            UIElement nextElement = null;

            try
            {
                var list = AccessibilityGroupDict[groupName];
                // IndexOf returns -1 when current is not in the group, so the scan starts at index
                // 0. For example, with current missing and elements A (hidden) and B (visible),
                // the result is B. The method returns null when current is the last match.
                for (int i = list.IndexOf(current) + 1; i < list.Count; i++)
                {
                    if (list[i].Visibility == Visibility.Visible && (!checkEnable || list[i].IsEnabled))
                    {
                        nextElement = list[i];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteExceptionLog(ex);
            }

            return nextElement;
        }

        #endregion Public Methods

        #region IPageContext Members

        /// <summary>
        /// Always allows exit. A page that must block leaving overrides this.
        /// </summary>
        public virtual bool ConfirmExit()
        {
            return true;
        }

        public virtual NavigationHandleStatus HandleNavigation(NavigationParameter navigationParameterObject)
        {
            // Ignored is the default reply, so a page handles navigation only if it overrides this
            // method.
            return NavigationHandleStatus.Ignored;
        }

        #endregion IPageContext Members

        #region Logging Methods

        /// <summary>
        /// The caller name and line number are filled in by the compiler at each call site. With
        /// ClassName "PageBase" and caller "Load", the source becomes "PageBase.Load".
        /// </summary>
        protected new void WriteDebugLog(string message, [CallerMemberName]string caller = "", [CallerLineNumber]int line = -1)
        {
            MiscUtils.WriteAccountDebugLog(message, $"{ClassName}.{caller}", line);
        }

        protected new void WriteLog(string message, [CallerMemberName]string caller = "", [CallerLineNumber]int line = -1)
        {
            MiscUtils.WriteAccountLog(message, $"{ClassName}.{caller}", line);
        }

        protected new void WriteExceptionLog(Exception ex, string prefix = "", [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountExceptionLog(ex, prefix, $"{ClassName}.{caller}", line);
        }

        /// <summary>
        /// Writes the message followed by the full stack trace on a new line at debug level. The
        /// line number is a fixed value rather than the caller's line.
        /// </summary>
        protected void WriteStackTraceLog(string message, StackTrace stackTrace, [CallerMemberName] string caller = "")
        {
            MiscUtils.WriteAccountDebugLog($"{message} @ \n{stackTrace.ToString()}", $"{ClassName}.{caller}", 151);
        }

        #endregion Logging Methods
    }
}
