/*
 * Static callbacks the host calls with a panel action handle. Each forwards to hact.action when it
 * is set; when it is null, void callbacks do nothing, while value callbacks return a fixed
 * default. Those defaults are 1 for the object-type query and the close, select and union
 * permission queries, and 0 for restart-by-button, commit, revert, input, menu and paint events.
 * utsDeleteAction links a handle back to the tasks in ExpTask.ListMyTask.
 */
using System;
using System.Windows.Forms;

namespace IxroTor
{
    public static class utsExpPanAction
    {
        public static void utsSetup(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.Setup();
            }
        }

        /// <summary>
        /// Finds tasks by reference equality of FAction with the handle's action, then disposes
        /// that action and clears it on every matching task. The handle's own action field is left
        /// unchanged, and nothing happens when no task has been created yet.
        /// </summary>
        public static void utsDeleteAction(HPANACTION hact)
        {
            if (hact.action != null)
            {
                if (ExpTask.ListMyTask != null)
                {
                    for (int i = 0; i < ExpTask.ListMyTask.Count; i++)
                    {
                        if (ExpTask.ListMyTask[i].FAction != null)
                        {
                            if (ExpTask.ListMyTask[i].FAction == hact.action)
                            {
                                ExpTask.ListMyTask[i].FAction.Dispose();
                                ExpTask.ListMyTask[i].FAction = null;
                            }
                        }
                    }
                }
                
            }
        }

        public static int utsGetSelectObjectType(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.GetSelectObjectType();
            }
            // Returns 1 as the object-type default when no action is attached.
            return 1;
        }

        public static void utsSetTaskAction(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.SetTaskAction();
            }
        }

        public static void utsClearTaskAction(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.ClearTaskAction();
            }
        }

        public static void utsCallHelp(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.CallHelp();
            }
        }

        public static int utsCanClose(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.CanClose();
            }
            // Allows closing by default, so a panel without an action never blocks the host.
            return 1;
        }

        public static int utsCanRestartByButton(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.CanRestartByButton();
            }
            // Restarting by button is refused when no action is attached.
            return 0;
        }
        public static void utsCancelNotify(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.CancelNotify();
            }
        }
        public static int utsCanSelectObject(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.CanSelectObject();
            }
            return 1;
        }
        public static int utsCanSelectThisObject(HPANACTION hact, int info)
        {
            if (hact.action != null)
            {
                return hact.action.CanSelectThisObject(info);
            }
            return 1;
        }

        public static int utsCanUnionGroupData(HPANACTION hact, int info)
        {
            if (hact.action != null)
            {
                return hact.action.CanUnionGroupData(info);
            }
            return 1;
        }

        public static int utsCommit(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.Commit();
            }
            return 0;
        }

        public static int utsSelectObject(HPANACTION hact, int info)
        {
            if (hact.action != null)
            {
                return hact.action.SelectObject(info);
            }
            return 0;
        }
        public static int utsRevert(HPANACTION hact)
        {
            if (hact.action != null)
            {
                return hact.action.Revert();
            }
            return 0;
        }

        public static int utsKeyDown(HPANACTION hact, uint key, uint repeatCount, uint flags)
        {
            if (hact.action != null)
            {
                return hact.action.KeyDown(key, repeatCount, flags);
            }
            return 0;
        }

        public static int utsLeftDown(HPANACTION hact, uint modKeys, ref System.Drawing.Point point)
        {
            if (hact.action != null)
            {
                // The point comes in by reference but is passed on by value, so changes the action
                // makes do not reach the host; utsRightDown is the one mouse callback that passes
                // it on by reference.
                return hact.action.LeftDown(modKeys, point);
            }
            return 0;
        }

        public static int utsLeftUp(HPANACTION hact, uint modKeys, ref System.Drawing.Point point)
        {
            if (hact.action != null)
            {
                return hact.action.LeftUp(modKeys, point);
            }
            return 0;
        }

        public static int utsMove(HPANACTION hact, uint modKeys, ref System.Drawing.Point point)
        {
            if (hact.action != null)
            {
                return hact.action.Move(modKeys, point);
            }
            return 0;
        }

        public static int utsRightDown(HPANACTION hact, uint modKeys, ref System.Drawing.Point point)
        {
            if (hact.action != null)
            {
                return hact.action.RightDown(modKeys, ref point);
            }
            return 0;
        }

        public static int utsRightUp(HPANACTION hact, uint modKeys, ref System.Drawing.Point point)
        {
            if (hact.action != null)
            {
                return hact.action.RightUp(modKeys, point);
            }
            return 0;
        }

        public static int utsCallPopupMenu(HPANACTION hact, IntPtr ahmenu)
        {
            if (hact.action != null)
            {
                return hact.action.CallPopupMenu(ahmenu);
            }
            return 0;
        }

        public static int utsPaint(HPANACTION hact, HDC dc, int erase, ref RECT rect)
        {
            if (hact.action != null)
            {
                // The rectangle is passed by reference, so the action can change the caller's
                // RECT; the erase flag is passed through unchanged.
                return hact.action.Paint(dc,erase, ref rect);
            }
            return 0;
        }
        public static void utsResetMessage(HPANACTION hact)
        {
            if (hact.action != null)
            {
                hact.action.ResetMessage();
            }
        }
        public static void utsIdleAction(HPANACTION hact, Int32 count)
        {
            if (hact.action != null)
            {
                // The count from the host is passed through unchanged.
                hact.action.IdleAction(count);
            }
        }
    }
}
