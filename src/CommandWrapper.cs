/*
 * A command that brings up the checkpoint view. Run looks for an open CheckPointViewContent among
 * the desktop's views, builds a new one if none is found or its Control is null, and asks the
 * desktop to show it. Any exception is logged and not rethrown.
 */
using System;
using System.Linq;
using JALLATIX.EIVS.CoreService;
using ICSharpCode.Core;
using System.Windows;
using JALLATIX.EIVS.Framework.Gui.Interface;
using JALLATIX.EIVS.Framework;

namespace JALLATIX.CU.CheckPoint
{
    public class CommandWrapper : AbstractCommand
    {

        /// <summary>
        /// Returns a fresh view on every call; Run builds its own instance and does not call this.
        /// </summary>
        public ViewContentBase BuildViewContent()
        {

            return new CheckPointViewContent();
        }


        public override void Run()
        {
            LogService.DebugWatch("CheckPointViewContent");
            try
            {
                // FirstOrDefault yields null when no checkpoint view is open, which the check
                // below handles.
                var checkPointViewContent = DesktopHelper.Desktop.ViewContentCollection.FirstOrDefault(p => p is CheckPointViewContent);

                //如果当前面板集不存在卡口界面，则添加
                if (checkPointViewContent == null || checkPointViewContent.Control == null)
                {
                    checkPointViewContent = new CheckPointViewContent();
                }
                DesktopHelper.Desktop.ShowView(checkPointViewContent);
            }
            catch (Exception ex)
            {
                LogService.Error(ex);
            }
            LogService.DebugWatch("ReplayVideoViewContent");
        }
    }
}
