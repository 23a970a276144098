/*
 * Window for video playback. The constructor creates a PlayRecordViewModel as DataContext and
 * hands it the timeline's view model and the docking panel for the player. It then sets up a
 * single-player VOD layout and subscribes to timeline events. A right-click on the timeline goes
 * to the player and refreshes which player menu items are enabled. Unloading the window closes the
 * timeline's video info window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using JALLATIX.CU.CheckPoint.ViewModel;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService;

namespace JALLATIX.CU.CheckPoint.UI
{
    /// <summary>
    /// WinPlayReocrd.xaml 的交互逻辑
    /// </summary>
    public partial class WinPlayReocrd : BaseWindow
    {

        public PlayRecordViewModel ViewModel
        {
            get
            {
                return DataContext as PlayRecordViewModel;
            }
        }

        public WinPlayReocrd()
        {
            InitializeComponent();

            DataContext = new PlayRecordViewModel();
            // TimeLine must be assigned here, because the lines below configure it through the
            // view model and would otherwise hit null.
            ViewModel.TimeLine = timeLine.ViewModel;
            ViewModel.DockPlayer = dockPnlPlayer;
            ViewModel.Layout.UseCase = UseCaseType.OnePlay;
            ViewModel.Layout.CanSetOnReplay = true;
            ViewModel.PlayerType = PlayerType.VODPlayVideo;
            ViewModel.TimeLine.LineType = TimeLineType.Video;
            ViewModel.TimeLine.SetLayout(PlayerLayoutType.One);
            ViewModel.TimeLine.MouseRightButtonDown += Player_MouseRightButtonDown;
            Unloaded += OnUnloaded;
            ViewModel.SetTimeLineEventHandle();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The guard covers a DataContext that no longer holds a PlayRecordViewModel and a
            // TimeLine that was never set.
            if (ViewModel != null && ViewModel.TimeLine != null)
            {
                ViewModel.TimeLine.CloseWinVideoInfo();
            }
        }

        private void Player_MouseRightButtonDown()
        {
            ViewModel.TimeLine.Player.SetMouseWnd();
            ViewModel.CheckPlayerMenuEnable();
        }
    }
}
