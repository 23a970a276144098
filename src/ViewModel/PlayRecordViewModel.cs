/*
 * Drives the playback page for recorded video. It holds the active replay timeline, enables or
 * disables the play, pause, resume and snapshot commands from replay status, and runs them. Button
 * availability comes from bit masks of allowed statuses, built once in the constructor and tested
 * against the timeline's status. Four per-panel dictionaries record which analysis overlays were
 * running, so they can be restarted each time that panel's replay starts and switched off when the
 * panel is cleared or plays past its last record. TimeLine must be assigned, and
 * SetTimeLineEventHandle called, before the commands and replay handlers can work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using JALLATIX.CU.CommonBusiness.Client;
using JALLATIX.CU.CommonBusiness.MediaPlayer;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.CU.Entity.Enums.User;
using JALLATIX.CU.Entity.Message;
using JALLATIX.CU.Entity.Utils;
using JALLATIX.CU.CommonBusiness.ClientSystemTime;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.DbBasic;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.WcfExtension;

using System.Timers;
using Timer = System.Timers.Timer;
using ICommand = System.Windows.Input.ICommand;
using ICSharpCode.Core;

namespace JALLATIX.CU.CheckPoint.ViewModel
{
    /// <summary>
    /// In each of the four locus dictionaries, a panel mapped to true has that overlay restarted on
    /// the next replay start. ReleaseAnalysisStatus only flips existing entries to false and never
    /// removes or adds keys, and a panel with no key counts as having no overlay.
    /// </summary>
    public class PlayRecordViewModel : IVSViewModelBase
    {

        /// <summary>
        ///     active Locus dic
        /// </summary>
        private Dictionary<RecordInfoManager, bool> ActionLocusDictionary { get; set; }


        /// <summary>
        ///     Pu Locus dic
        /// </summary>
        private Dictionary<RecordInfoManager, bool> PuLocusDictionary { get; set; }


        /// <summary>
        ///     Face Recognized Locus dic
        /// </summary>
        private Dictionary<RecordInfoManager, bool> FaceRecognizeLocusDictionary { get; set; }


        /// <summary>
        ///     Face Captured Locus dic
        /// </summary>
        private Dictionary<RecordInfoManager, bool> FaceCaptureDictionary { get; set; }


        #region Properties
        public RecordSearchViewModel SearchViewModel { get; set; }

        private ReplayTimeLine timeLine;
        /// <summary>
        /// The assigned value must be a RecordTimeLine, because the setter casts it with as and
        /// dereferences LineData, so any other ReplayTimeLine throws NullReferenceException. Each
        /// assignment hooks the panel-clear and layout-change callbacks and, when a player already
        /// exists, registers this view model for its control messages.
        /// </summary>
        public ReplayTimeLine TimeLine
        {
            get { return timeLine; }
            set
            {
                timeLine = value;
                (timeLine as RecordTimeLine).LineData.Layout = Layout;
                timeLine.PanelClearEvent += TimeLineOnPanelClearEvent;
                timeLine.WinLayoutChanged = WinLayoutChanged;

                if (timeLine.Player != null)
                    timeLine.Player.AddOcxMessageHandle(this);
            }
        }

        /// <summary>
        /// 窗口布局改变；
        /// </summary>
        /// <param name="layoutType">布局类型</param>
        /// <param name="reAddEvent">是否需要重新注册事件</param>
        void WinLayoutChanged(PlayerLayoutType layoutType, bool reAddEvent)
        {
            IsPaneMagnify = false;//退出大预览模式；
        }

        /// <summary>
        /// 是否处于大窗口预览状态；
        /// </summary>
        public bool IsPaneMagnify { get; set; }

        /// <summary>
        /// Dropping the overlay flags when a panel is cleared stops a later replay start on that
        /// panel from restarting overlays that belonged to its previous content.
        /// </summary>
        void TimeLineOnPanelClearEvent(RecordInfoManager panel)
        {
            ReleaseAnalysisStatus(panel);
        }

        /// <summary>
        /// 当前TimeLine使用的player
        /// </summary>
        public ReplayPlayer Player
        {
            get
            {
                // Returns null until TimeLine is assigned.
                if (null == TimeLine) return null;
                return TimeLine.Player;
            }
        }

        /// <summary>
        /// 是否回放
        /// </summary>
        public bool IsReplay
        {
            get { return Get(() => IsReplay); }
            set
            {
                // The value is stored before permissions are evaluated. Download help can be
                // opened only in replay mode, and only when the logged-in user holds either of the
                // two download-progress operation codes; leaving replay always turns it off.
                Set(() => IsReplay, value);
                if (value)
                {
                    IsCanOpenDownloadHelp = SingletonObj.LoginUserOperationCode.Contains(RoleOperationCode.ViewDownloadProgress) ||
                                            SingletonObj.LoginUserOperationCode.Contains(RoleOperationCode.ViewDownloadProgressOnclient);

                }
                else
                {
                    IsCanOpenDownloadHelp = false;
                }
            }
        }

        public bool IsCanOpenDownloadHelp
        {
            get { return Get(() => IsCanOpenDownloadHelp); }
            set { Set(() => IsCanOpenDownloadHelp, value); }
        }

        public PlayerType PlayerType
        {
            get { return Get(() => PlayerType); }
            set
            {
                // Any assignment empties DockPlayer first. For Pc, all panels are stopped, the
                // cached replay player's control is docked and becomes TimeLine.Player, and
                // channel name headers are blanked; for other types nothing is docked. DockPlayer
                // and TimeLine must be set, and RecordPanels must hold at least one panel because
                // the first one is selected afterwards.
                Set(() => PlayerType, value);
                DockPlayer.Children.Clear();
                if (value == PlayerType.Pc)
                {
                    TimeLine.StopAllPanel();
                    IsReplay = true;
                    DockPlayer.Children.Add(TimeLine.ReplayPlayerCache.OcxElement);
                    TimeLine.Player = TimeLine.ReplayPlayerCache;
                    TimeLine.RecordPanels.ForEach(p => p.WndNameHead = string.Empty); //回放屏蔽通道名称；
                }
                TimeLine.RecordPanels[0].Selected();
            }
        }

        public bool IsShowDownloadHelperPop
        {
            get { return Get(() => IsShowDownloadHelperPop); }
            set { Set(() => IsShowDownloadHelperPop, value); }
        }

        /// <summary>
        /// Timer with a 5000 ms interval whose Elapsed handler hides the download helper popup;
        /// System.Timers.Timer raises Elapsed on a thread-pool thread.
        /// </summary>
        private readonly Timer downloadHelperTimer;

        public bool IsCanLocalSnapshot
        {
            get { return Get(() => IsCanLocalSnapshot); }
            set { Set(() => IsCanLocalSnapshot, value); }
        }

        /// <summary>
        /// Bit masks of the replay statuses in which pause, backward play and forward play may be
        /// enabled, built once by InitMasks and read through MatchStatus.
        /// </summary>
        private int pauseMask;
        private int playBackwardMask;
        private int playForwardMask;

        public DockPanel DockPlayer { get; set; }


        public ICommand LocalSnapCommand { get; set; }

        public ICommand ResumeCommand { get; set; }

        public ICommand PlayControlCommand { get; set; }

        public LayoutViewModel Layout
        {
            get { return Get(() => Layout); }
            set { Set(() => Layout, value); }
        }

        /// <summary>
        ///     IoC type messenger
        /// </summary>
        private readonly TypeMessenger typeMessenger;
        #endregion
        #region 构造函数

        #endregion
        public PlayRecordViewModel()
        {
            // Plug-in messages arrive through the shared messenger, and toolbar refresh requests
            // among them are handled by MessageProcess.
            typeMessenger = IVSMessageSingletonManager.GetInstance<TypeMessenger>();
            typeMessenger.Subscribe<CommonMessageBetweenPlugIns>(new Action<CommonMessageBetweenPlugIns>(MessageProcess));

            // Masks are built before the commands are created because CanPlayControl reads them to
            // decide button state.
            InitMasks();
            LocalSnapCommand = new DelegateCommand(LocalSnap, CanLocalSnap);
            ResumeCommand = new DelegateCommand(Resume, CanResume);

            PlayControlCommand = new DelegateCommand<string>(PlayControl, CanPlayControl);
            downloadHelperTimer = new Timer(5000);
            downloadHelperTimer.Elapsed += new ElapsedEventHandler(downloadHelperTimer_Elapsed);
            // The layout child reports layout picks through SetLayout and is marked for the replay
            // use case.
            Layout = CreateChild<LayoutViewModel>();
            Layout.SetLayoutAction = SetLayout;
            Layout.UseCase = UseCaseType.Replay;

            ActionLocusDictionary = new Dictionary<RecordInfoManager, bool>();
            PuLocusDictionary = new Dictionary<RecordInfoManager, bool>();
            FaceCaptureDictionary = new Dictionary<RecordInfoManager, bool>();
            FaceRecognizeLocusDictionary = new Dictionary<RecordInfoManager, bool>();
        }

        #region 方法
        private void MessageProcess(CommonMessageBetweenPlugIns paras)
        {
            bool state = true;
            switch (paras.MessageType)
            {
                case CuMessageType.PuRefreshToolBar:
                    try
                    {
                        // If the content is not a bool, the unboxing failure is logged and state
                        // stays true, which skips the toolbar change below.
                        state = ((bool)paras.MessageContent);
                    }
                    catch (Exception e)
                    {
                        LogService.Error(e);
                    }
                    // Only a false content changes the player: active-pane toolbar refreshing is
                    // turned on unless the current panel is an intelligent-analysis window.
                    if (!state)
                        Player.RefreshActivePaneToolbar = (TimeLine as RecordTimeLine).LineData.CurrentPanel.WndType != WndType.IntelligentAnalysis;

                    break;
            }
        }

        #region Resume

        /// <summary>
        /// Resume is offered only while the current panel's status is Push or AsynchronousPush;
        /// every other status, Pause included, returns false.
        /// </summary>
        bool CanResume(object obj)
        {
            if (TimeLine == null) return false;
            ReplayStatusType status = (TimeLine as RecordTimeLine).LineData.CurrentPanel.PlayInfo.Status;
            if (status==ReplayStatusType.Push||status==ReplayStatusType.AsynchronousPush)
                return true;
            return false;
        }

        void Resume()
        {
            RecordInfoManager panel = (TimeLine as RecordTimeLine).LineData.CurrentPanel;
            // Replays in the direction the panel was last playing, so a panel last playing
            // Backward resumes Backward; true is passed to Play as its second argument.
            ReplayDirectionType direction = panel.PlayInfo.Direction;
            (TimeLine as RecordTimeLine).LineData.CurrentPanel.Play(direction, true);
        }

        #endregion

        /// <summary>
        /// Must run after TimeLine is assigned and its panels exist. Each call adds another
        /// subscription per panel, so a second call makes both handlers run twice per event.
        /// </summary>
        public void SetTimeLineEventHandle()
        {
            foreach (RecordInfoManager item in TimeLine.RecordPanels)
            {
                item.ReplayStartEvent += OnReplayStartEvent;
                item.ReplayStopEvent += OnReplayStopEvent;
            }
        }

        /// <summary>
        /// On every replay start, for example after a jump within the record, restarts through the
        /// player each overlay flagged true for this panel, using its window id. A failed start is
        /// logged and clears that flag and the panel's IsAddAnalysisResult, so the overlay is not
        /// retried on later starts, while the remaining overlays are still attempted.
        /// </summary>
        private void OnReplayStartEvent(RecordInfoManager panel)
        {
            LogService.Info("[ReplayVideo]-[UI], OnReplayStartEvent <-----");
            if (null == panel)
            {
                LogService.Warn("[ReplayVideo]-[UI], OnReplayStartEvent meet panel null");
                LogService.Info("[ReplayVideo]-[UI], OnReplayStartEvent ----->");
                return;
            }
            // ContainsKey is checked first so a panel that was never registered is skipped instead
            // of throwing KeyNotFoundException.
            if (ActionLocusDictionary.ContainsKey(panel) && ActionLocusDictionary[panel])
            {
                try
                {
                    Player.StartActionLocus((uint)panel.WndId);
                    LogService.Info("[ReplayVideo]-[UI], Restart action locus success");
                }
                catch (Exception)
                {
                    ActionLocusDictionary[panel] = false;
                    panel.IsAddAnalysisResult = false;
                    LogService.WarnFormatted("[ReplayVideo]-[UI], Start action locus fail when record jump, win id: {0}", panel.WndId);
                }
            }

            if (PuLocusDictionary.ContainsKey(panel) && PuLocusDictionary[panel])
            {
                try
                {
                    // The PU overlay also needs the panel's camera code alongside the window id.
                    Player.StartPuLocus((uint)panel.WndId, panel.CameraCode);
                    LogService.Info("[ReplayVideo]-[UI], Restart PU action locus success");
                }
                catch (Exception)
                {
                    PuLocusDictionary[panel] = false;
                    panel.IsAddAnalysisResult = false;
                    LogService.WarnFormatted("[ReplayVideo]-[UI], Start PU action locus fail when record jump, win id: {0}", panel.WndId);
                }
            }

            if (FaceRecognizeLocusDictionary.ContainsKey(panel) && FaceRecognizeLocusDictionary[panel])
            {
                try
                {
                    Player.StartFaceRecognizeLocus((uint)panel.WndId);
                    LogService.Info("[ReplayVideo]-[UI], Restart face recognize locus success");
                }
                catch (Exception)
                {
                    FaceRecognizeLocusDictionary[panel] = false;
                    panel.IsAddAnalysisResult = false;
                    LogService.WarnFormatted("[ReplayVideo]-[UI], Start face recognize locus fail when record jump, win id: {0}", panel.WndId);
                }
            }

            if (FaceCaptureDictionary.ContainsKey(panel) && FaceCaptureDictionary[panel])
            {
                try
                {
                    Player.StartFaceCaptureLocus((uint)panel.WndId);
                    LogService.Info("[ReplayVideo]-[UI], Restart face capture locus success");
                }
                catch (Exception)
                {
                    FaceCaptureDictionary[panel] = false;
                    panel.IsAddAnalysisResult = false;
                    LogService.WarnFormatted("[ReplayVideo]-[UI], Start face capture locus fail when record jump, win id: {0}", panel.WndId);
                }
            }
            
            
            LogService.Info("[ReplayVideo]-[UI], OnReplayStartEvent ----->");
        }

        private void OnReplayStopEvent(RecordInfoManager panel)
        {
            // Acts only on a stopped panel with an initialised camera code and at least one
            // record; the record count check also keeps Max from throwing on an empty sequence.
            if (null != panel && panel.IsInitCameraCode && panel.RecordInfos.Count > 0 &&
                ReplayStatusType.Stop == panel.PlayInfo.Status)
            {
                // Example: records ending 10:00 and 10:30 give maxTime 10:30. A stop at 10:30 or
                // later releases the overlays, while a stop at 10:15 keeps the flags so the next
                // start restarts them.
                DateTime maxTime = panel.RecordInfos.Max(r => r.RealEndTime);
                if (panel.PlayInfo.PlayTime >= maxTime)
                {
                    //release analysis status when play end
                    ReleaseAnalysisStatus(panel);
                }
            }
        }

        /// <summary>
        /// Sets only existing flags to false, then clears IsAddAnalysisResult. The panel must not
        /// be null, since Dictionary.ContainsKey throws ArgumentNullException on a null key and the
        /// last line dereferences it.
        /// </summary>
        private void ReleaseAnalysisStatus(RecordInfoManager panel)
        {
            if (ActionLocusDictionary.ContainsKey(panel))
            {
                ActionLocusDictionary[panel] = false;
            }
            if (PuLocusDictionary.ContainsKey(panel))
            {
                PuLocusDictionary[panel] = false;
            }
            if (FaceRecognizeLocusDictionary.ContainsKey(panel))
            {
                FaceRecognizeLocusDictionary[panel] = false;
            }
            if (FaceCaptureDictionary.ContainsKey(panel))
            {
                FaceCaptureDictionary[panel] = false;
            }
            panel.IsAddAnalysisResult = false;

        }

        /// <summary>
        /// Computes and publishes IsCanLocalSnapshot as a side effect. A snapshot needs a current
        /// panel that is not stopped, a record covering the shared sync play time when the panel is
        /// synchronized, and storage other than None. Example: a paused panel in the sync list with
        /// no record at the sync time yields false.
        /// </summary>
        bool CanLocalSnap(object obj)
        {
            if (TimeLine == null) return false;
            RecordInfoManager panel = (TimeLine as RecordTimeLine).LineData.CurrentPanel;
            IsCanLocalSnapshot = !(panel.PlayInfo.Status == ReplayStatusType.Stop);
            if (panel.IsInSyncList&&null==panel.GetRecordByPlayTime(TimeLine.SyncPlayInfo.PlayTime))
            {
                IsCanLocalSnapshot = false;
            }
            if (IsCanLocalSnapshot)
            {
                if (panel.PlayInfo.Storage == StorageType.None)
                {
                    IsCanLocalSnapshot = false;
                }
            }
            return IsCanLocalSnapshot;
        }
        #endregion
        private void LocalSnap()
        {
            TimeLine.LocalSnapshotSingle();
        }

        /// <summary>
        /// Lighter refresh of IsCanLocalSnapshot that tests only the stopped status, without the
        /// sync-list and storage tests CanLocalSnap applies.
        /// </summary>
        public void CheckPlayerMenuEnable()
        {
            var panel = (TimeLine as RecordTimeLine).LineData.CurrentPanel;
            IsCanLocalSnapshot = !(panel.PlayInfo.Status == ReplayStatusType.Stop);
        }

        #region playControl

        /// <summary>
        /// Command strings are PlayForward, PlayBackward and Pause, and any other value does
        /// nothing. Forward and backward play are refused while ProcessProtectWrapper reports
        /// overload, whereas Pause always runs.
        /// </summary>
        void PlayControl(string type)
        {
            if (type == null) return;
            switch (type)
            {
                case "PlayForward":
                    if (!ProcessProtectWrapper.IsNotOverLoad())
                        return;
                    (TimeLine as RecordTimeLine).LineData.CurrentPanel.Play(ReplayDirectionType.Forward);
                    break;
                case "PlayBackward":
                    if (!ProcessProtectWrapper.IsNotOverLoad())
                        return;
                    (TimeLine as RecordTimeLine).LineData.CurrentPanel.Play(ReplayDirectionType.Backward);
                    break;
                case "Pause":
                    (TimeLine as RecordTimeLine).LineData.CurrentPanel.Pause();
                    break;
            }
        }

        bool CanPlayControl(string type)
        {
            if (type == null) return false;
            if (TimeLine == null) return false;
            RecordInfoManager panel = (TimeLine as RecordTimeLine).LineData.CurrentPanel;
            if (null == panel) return false;

            // Every command first requires a current panel with an initialised camera code and at
            // least one record.
            if (!panel.IsInitCameraCode || panel.RecordInfos.Count == 0)
            {
                return false;
            }

            switch (type)
            {
                case "PlayForward":
                    //前趋
                    if (!MatchStatus(playForwardMask))
                        return false;
                    // When the TV wall player is in use, forward play needs the panel's wall cell
                    // to have a decode id.
                    if (TimeLine.Player is TVWallRePlayer
                        && (panel.TvWallCell == null
                        || string.IsNullOrWhiteSpace(panel.TvWallCell.DecodeID)))//回放电视墙时，解码Id为空禁用play；
                        return false;
                    // A synchronized panel is enabled without a record-range check. Otherwise some
                    // record must end after the play time: at 10:20 with records ending 10:00 and
                    // 10:30 the count is 1, so forward play is allowed; at 10:40 it is 0.
                    if (panel.IsInSyncList)
                        return true;
                    else
                    {
                        if (panel.RecordInfos.Count(r => r.RealEndTime > panel.PlayInfo.PlayTime) > 0)
                        {
                            return true;
                        }
                    }
                    return false;
                case "PlayBackward":
                    //后继
                    if (PlayerType == PlayerType.TvWall) return false;
                    if (!panel.IsEnableVcr)
                        return false;
                    if (panel.StorageType == StorageType.NVR) return false;
                    if (panel.IsOnWall && panel.IsLiteWallMode) return false;
                    if (MatchStatus(playBackwardMask))
                    {
                        if (panel.IsInSyncList)
                        {
                            if (IsHasLiteWallInSyncList()) return false;
                            // In sync mode, backward play needs the shared sync playback running
                            // and already past the sync start time; with the start at or after the
                            // play time there is nothing behind to play.
                            if (TimeLine.SyncPlayInfo.Status == ReplayStatusType.Stop || (TimeLine.SyncStartTime >= TimeLine.SyncPlayInfo.PlayTime))
                            {
                                return false;
                            }
                            return true;
                        }

                        else
                        {
                            // Otherwise at least one record must start before the current play
                            // time.
                            if (panel.RecordInfos.Count(r => r.RealStartTime < panel.PlayInfo.PlayTime) > 0)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                case "Pause":
                    // Pause needs VCR support and a status in pauseMask.
                    if (panel.IsEnableVcr)
                        return MatchStatus(pauseMask);
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when any synchronized panel is on the wall in lite-wall mode; a single such panel
        /// disables backward play for the whole sync group.
        /// </summary>
        bool IsHasLiteWallInSyncList()
        {
            return
                TimeLine.SyncPanelList.Any(
                    p =>
                    p.IsOnWall && p.IsLiteWallMode);
        }
        #endregion
        private void SetLayout(PlayerLayoutType obj)
        {
            // Assigns Pc only when another type is active, since assigning PlayerType stops all
            // panels and rebuilds the docked player; the timeline is then set to the Full layout.
            if (PlayerType.Pc == PlayerType)
            {
            }
            else
            {
                PlayerType = PlayerType.Pc;
            }
            TimeLine.SetLayout(PlayerLayoutType.Full);
        }


        #region masks

        /// <summary>
        /// Example: under status Play, forward play is disabled because playForwardMask lacks Play,
        /// while backward and pause are allowed. Under Stop, forward and backward are allowed but
        /// pause is not. One list is reused and cleared between masks, which is only safe because
        /// CreateStatusMask reads it immediately.
        /// </summary>
        private void InitMasks()
        {
            var statuses = new List<ReplayStatusType>();
            statuses.AddRange(new List<ReplayStatusType>
			                          	{
			                          		ReplayStatusType.Forward,
			                          		ReplayStatusType.Backward,
			                          		ReplayStatusType.Stop,
			                          		ReplayStatusType.Push,
			                          		ReplayStatusType.AsynchronousPush,
			                          		ReplayStatusType.Pause
			                          	});
            playForwardMask = CreateStatusMask(statuses);

            statuses.Clear();
            statuses.AddRange(new List<ReplayStatusType>
			                          	{
			                          		ReplayStatusType.Play,
			                          		ReplayStatusType.Stop,
			                          		ReplayStatusType.Push,
			                          		ReplayStatusType.AsynchronousPush,
			                          		ReplayStatusType.Forward
			                          	});
            playBackwardMask = CreateStatusMask(statuses);
            statuses.Clear();

            statuses.AddRange(new List<ReplayStatusType>
			                          	{
			                          		ReplayStatusType.Play,
			                          		ReplayStatusType.Forward,
			                          		ReplayStatusType.Backward,
			                          		ReplayStatusType.Pause
			                          	});
            pauseMask = CreateStatusMask(statuses);
            statuses.Clear();
        }

        /// <summary>
        /// Tests the timeline-level LineData.PlayInfo status, not the current panel's, against the
        /// mask. A status with no case here yields false. Example: under Pause, pauseMask holds the
        /// Pause bit so Pause is enabled, while playBackwardMask lacks it.
        /// </summary>
        private bool MatchStatus(int mask)
        {
            switch ((TimeLine as RecordTimeLine).LineData.PlayInfo.Status)
            {
                case ReplayStatusType.Play:
                    if ((mask & (int)ReplayStatusMask.Play) == (int)ReplayStatusMask.Play)
                        return true;
                    break;
                case ReplayStatusType.Forward:
                    if ((mask & (int)ReplayStatusMask.Forward) == (int)ReplayStatusMask.Forward)
                        return true;
                    break;
                case ReplayStatusType.Push:
                    if ((mask & (int)ReplayStatusMask.Push) == (int)ReplayStatusMask.Push)
                        return true;
                    break;
                case ReplayStatusType.Stop:
                    if ((mask & (int)ReplayStatusMask.Stop) == (int)ReplayStatusMask.Stop)
                        return true;
                    break;
                case ReplayStatusType.AsynchronousPush:
                    if ((mask & (int)ReplayStatusMask.AsynchronousPush) == (int)ReplayStatusMask.AsynchronousPush)
                        return true;
                    break;
                case ReplayStatusType.Backward:
                    if ((mask & (int)ReplayStatusMask.Backward) == (int)ReplayStatusMask.Backward)
                        return true;
                    break;
                case ReplayStatusType.Pause:
                    if ((mask & (int)ReplayStatusMask.Pause) == (int)ReplayStatusMask.Pause)
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// ORs each status's ReplayStatusMask bit into an int. Duplicates change nothing, statuses
        /// without a case are skipped, and an empty list yields 0, which MatchStatus never matches.
        /// </summary>
        private int CreateStatusMask(List<ReplayStatusType> types)
        {
            int mask = 0;
            foreach (ReplayStatusType type in types)
            {
                switch (type)
                {
                    case ReplayStatusType.Play:
                        mask = mask | (int)ReplayStatusMask.Play;
                        break;
                    case ReplayStatusType.Forward:
                        mask = mask | (int)ReplayStatusMask.Forward;
                        break;
                    case ReplayStatusType.Push:
                        mask = mask | (int)ReplayStatusMask.Push;
                        break;
                    case ReplayStatusType.Stop:
                        mask = mask | (int)ReplayStatusMask.Stop;
                        break;
                    case ReplayStatusType.AsynchronousPush:
                        mask = mask | (int)ReplayStatusMask.AsynchronousPush;
                        break;
                    case ReplayStatusType.Backward:
                        mask = mask | (int)ReplayStatusMask.Backward;
                        break;
                    case ReplayStatusType.Pause:
                        mask = mask | (int)ReplayStatusMask.Pause;
                        break;
                }
            }
            return mask;
        }

        #endregion


        #region download
        void downloadHelperTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Writes only when the popup is shown, so a hidden popup is left untouched.
            if (IsShowDownloadHelperPop)
            {
                IsShowDownloadHelperPop = false;
            }
        }
        #endregion
    }

}
