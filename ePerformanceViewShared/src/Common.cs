/*
 * Sets Text, Enabled or TabStop on a Windows Forms control from any thread. Each public method
 * checks InvokeRequired. On a thread other than the one that owns the control's handle, it passes
 * a cached delegate to Control.Invoke, which blocks the caller until the UI thread has run the
 * matching private proc. On the owning thread it calls that proc directly. The three delegate
 * fields are built once, when the type initializes, and every call shares them.
 */
using System;
using System.Windows.Forms;

namespace ePerformance.View.Shared
{
    public class Common
    {
        #region Update Property

        #region Update String

        /// <summary>
        /// Its signature matches updateStringProc, so it can be marshalled through Control.Invoke
        /// with an object array holding the control and the text.
        /// </summary>
        private delegate void updateStringDelegate(Control control, String str);
        private static updateStringDelegate updateStringHandler = new updateStringDelegate(updateStringProc);

        /// <summary>
        /// update control's text property.
        /// </summary>
        /// <param name="control">control handle.</param>
        public static void UpdateString(Control control, String str)
        {
            // Unlike the Enabled and TabStop helpers, this one also skips a control that is being
            // disposed, so no Invoke is attempted on it.
            if (control == null || control.Disposing)
                return;

            // Invoke is synchronous, so on either path the text is already set when UpdateString
            // returns.
            if (control.InvokeRequired)
                control.Invoke(updateStringHandler, new object[] { control, str });
            else
                updateStringProc(control, str);
        }

        private static void updateStringProc(Control control, String str)
        {
            // This second null check covers the marshalled path, where the control arrives through
            // the Invoke argument array.
            if (control != null)
                control.Text = str;
        }
        #endregion

        #region Update Enabled

        private delegate void updateEnabledDelegate(Control control, bool state);
        // updateEnabledProc()'s delegate.
        private static updateEnabledDelegate updateEnabledHandler = new updateEnabledDelegate(updateEnabledProc);

        /// <summary>
        /// update control's enable property
        /// </summary>
        /// <param name="control">control handle.</param>
        /// <param name="state">enable state.</param>
        public static void UpdateEnabled(Control control, bool state)
        {
            if (control == null) return;

            if (control.InvokeRequired)
                control.Invoke(updateEnabledHandler, new object[] { control, state });
            else
                updateEnabledProc(control, state);
        }

        private static void updateEnabledProc(Control control, bool state)
        {
            if (control != null)
                control.Enabled = state;
        }
        #endregion

        #region Update TabStop
        private delegate void updateTapStopDelegate(Control control, bool state);
        private static updateTapStopDelegate updateTabStopHandler = new updateTapStopDelegate(updateTabStopProc);

        /// <summary>
        /// Update the TabStop property of the control. 
        /// </summary>
        /// <param name="control">control handle.</param>
        /// <param name="state">true if the control is to be set <see cref="Control.TabStop"/> AS enabled;otherwise false.</param>
        public static void UpdateTabStop(Control control, bool state)
        {
            if (control == null) return;

            if (control.InvokeRequired)
                control.Invoke(updateTabStopHandler, new object[] { control, state });
            else
                updateTabStopProc(control, state);
        }

        private static void updateTabStopProc(Control control, bool state)
        {
            if (control != null)
                control.TabStop = state;
        }
        #endregion

        #endregion

    }
}
