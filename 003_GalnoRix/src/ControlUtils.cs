/*
 * Static helpers for WinForms controls: resizing and moving by deltas, walking up to the enclosing
 * form, reading AutoSize through reflection, and checking focus by window handle.
 * DetectUserActivity combines the shared gIsScrolling flag, which callers set through
 * SetIsScrolling, with a non-removing peek at the thread's message queue. It looks for clicks, key
 * presses, wheel moves or scroll-bar clicks, and it clears the flag after each check.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Interop;

using Melrilix.Windows;

namespace GalnoRix {
    public class ControlUtils {
        public const int TWIPS_PER_INCH = 1440;

        /// <summary>
        /// A null control is ignored and negative deltas shrink it; for example, width 100 with
        /// DelX -20 becomes 80.
        /// </summary>
        public static void InflateControl(Control AControl, int DelX, int DelY) {
            if (AControl != null) {
                AControl.Width = AControl.Width + DelX;
                AControl.Height = AControl.Height + DelY;
                }
            }

        public static void MoveControl(Control AControl, int DelX, int DelY) {
            if (AControl != null) {
                AControl.Left = AControl.Left + DelX;
                AControl.Top = AControl.Top + DelY;
                }
            }


        /// <summary>
        /// Returns false if the runtime type has no public AutoSize property, if the value is not a
        /// bool, or if the getter throws.
        /// </summary>
        private static bool AdjustControlsToDPI_IsControlAutoSize(Control AControl) {
            try {
                PropertyInfo p = AControl.GetType().GetProperty("AutoSize");
                if (!(p == null)) {
                    return (bool)p.GetValue(AControl, null);
                    }
                } catch {
                }
            return false;
            }

        /// <summary>
        /// Recurses through Parent until it finds a Form, and returns a control that is itself a
        /// Form unchanged. Returns null when the chain ends without a form, including for a null
        /// argument.
        /// </summary>
        public static Form GetParentForm(Control parent) {
            if (parent == null) {
                return null;
                }

            Form form = parent as Form;
            if (form != null) {
                return form;
                }

            return ControlUtils.GetParentForm(parent.Parent);
            }   
 

        /// <summary>
        /// Control.FromHandle yields null for a handle no control in this process owns, so such
        /// handles give false.
        /// </summary>
        public static bool IsFocusInsideControl(long ControlHandle) {
             Control c = Control.FromHandle(new IntPtr(ControlHandle));

	        return (c != null) ? c.ContainsFocus : false;
            }

        public static bool DetectUserActivity_MessageInQueue(WindowsMessage AMsgId,  out nint WParam) {
            MSG lMessage = default(MSG);

            // A remove flag of 0 leaves the message in the queue, so the normal message loop still
            // processes it.
            const int lRemove = 0;
            // Setting the minimum and maximum filters to the same id matches only that message; a
            // null window matches any window of the current thread.
            bool lResult = NativeMethods.PeekMessage(out lMessage, new IntPtr(0), (uint)AMsgId, (uint)AMsgId, (WindowsMessageEx)lRemove);
	        WParam = lMessage.wParam;
	        return lResult;
            }

        public static bool DetectUserActivity() {
            nint WParam;
	        // Evaluation short-circuits, so the queue is peeked only while gIsScrolling is false.
	        // A non-client click counts only when its wParam hit-test code is one of the two
	        // scroll-bar values.
	        bool Result = (gIsScrolling ||

		        DetectUserActivity_MessageInQueue(WindowsMessage.WM_LBUTTONDOWN, out WParam) ||  // 0x0201 
		        DetectUserActivity_MessageInQueue(WindowsMessage.WM_KEYDOWN, out WParam) || // $0100
		        DetectUserActivity_MessageInQueue(WindowsMessage.WM_MOUSEWHEEL, out WParam) || // $020A
		        (DetectUserActivity_MessageInQueue(WindowsMessage.WM_NCLBUTTONDOWN /* Non-client Left mouse button down */, out WParam) &&
			        new ArrayList { 
				        (WindowsMessageEx)6 /* HTVSCROLL */, 
				        (WindowsMessageEx)7 /* HTHSCROLL */ }.Contains((WindowsMessageEx)(int)WParam))
	        );
	
	        // Clearing the flag after reading it means a scroll reported through SetIsScrolling
	        // counts as activity for one call only.
	        SetIsScrolling(false);
	
	        return Result;
            }
        /// <summary>
        /// Sets the IsScrolling flag.
        /// </summary>
        /// <param name="Value">true if the user is scrolling, otherwise false</param>
        public static void SetIsScrolling(bool Value) {
            if (Value != gIsScrolling) {
                gIsScrolling = Value;
                }
            }

        // Variables globales.
        public static bool gIsScrolling = false;
        }
    }
