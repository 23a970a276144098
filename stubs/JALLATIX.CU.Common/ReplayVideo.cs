// Stand-in for the client's replay add-in: a view that lists the record groups sent to it; it plays no video.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using ICSharpCode.Core;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Message;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.Framework.Gui.Interface;

namespace JALLATIX.EIVS.Framework
{
    /// <summary>
    /// Shows the replay view, reusing an open one.
    /// </summary>
    public class ReplayVideoCommand : AbstractCommand
    {
        public override void Run()
        {
            DesktopHelper.Desktop.ShowView(DesktopHelper.Desktop.ViewContentCollection.OfType<ReplayVideoViewContent>().FirstOrDefault() ?? new ReplayVideoViewContent());
        }
    }

    /// <summary>
    /// Lists each record group of the last PassTollToReplay message: camera, record count and times.
    /// </summary>
    public class ReplayVideoViewContent : ViewContentBase
    {
        private readonly ListBox groups = new ListBox();

        public ReplayVideoViewContent()
        {
            ViewName = "ReplayVideoViewContent";
            TitleText = "Replay";
            IVSMessageSingletonManager.GetInstance<TypeMessenger>().Subscribe<CommonMessageBetweenPlugIns>(Receive);
        }

        public override object Control
        {
            get { return groups; }
        }

        private void Receive(CommonMessageBetweenPlugIns message)
        {
            var records = message.MessageContent as Dictionary<RecordGroupByEntity, ObservableCollection<RecordInfo>>;
            if (message.MessageType != CuMessageType.PassTollToReplay || records == null)
            {
                return;
            }
            groups.Dispatcher.BeginInvoke(new Action(() =>
            {
                groups.Items.Clear();
                foreach (var group in records)
                {
                    groups.Items.Add(string.Format("{0} ({1}): {2} x {3:yyyy-MM-dd HH:mm:ss} - {4:yyyy-MM-dd HH:mm:ss}", group.Key.CameraName, group.Key.CameraCode, group.Value.Count,
                        group.Value.Min(r => r.RealStartTime).ToLocalTime(), group.Value.Max(r => r.RealEndTime).ToLocalTime()));
                }
            }));
        }
    }
}
