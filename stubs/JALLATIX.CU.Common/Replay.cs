// Stand-in for the client's replay timeline and media player (JALLATIX.CU.Common.ViewModel, JALLATIX.CU.CommonBusiness.MediaPlayer): panels hold record groups and follow play, pause and stop; there is no video.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JALLATIX.CU.CommonBusiness;
using JALLATIX.CU.CommonBusiness.MediaPlayer;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService;

namespace JALLATIX.CU.Common.ViewModel
{
    /// <summary>
    /// The panels of a replay and the record groups in them.
    /// </summary>
    public class ReplayTimeLine : NotifyObject
    {
        private const int PanelCount = 4;
        private readonly object panelsLock = new object();

        public ReplayTimeLine()
        {
            RecordPanels = Enumerable.Range(0, PanelCount).Select(id => new RecordInfoManager(id, this)).ToList();
            ReplayPlayerCache = new ReplayPlayer();
            Player = ReplayPlayerCache;
            PanelLock = new object();
        }

        public event Action<RecordInfoManager> PanelClearEvent;

        public event Action RecordsChangedEvent;

        public event Action LineStartTimeChanged;

        public event Action MouseRightButtonDown;

        public Action<PlayerLayoutType, bool> WinLayoutChanged { get; set; }

        public ReplayPlayer Player { get; set; }

        public ReplayPlayer ReplayPlayerCache { get; private set; }

        public List<RecordInfoManager> RecordPanels { get; private set; }

        public TimeLineType LineType { get; set; }

        public PlayerLayoutType Layout
        {
            get { return Get(() => Layout); }
            private set { Set(() => Layout, value); }
        }

        public bool IsBusy
        {
            get { return Get(() => IsBusy); }
            private set { Set(() => IsBusy, value); }
        }

        public ReplayAlarmTypeViewModel AlarmTypeViewModel { get; set; }

        public object PanelLock { get; private set; }

        public bool IsMustGetFreePanel { get; set; }

        public IEnumerable<RecordInfoManager> SyncPanelList
        {
            get { return RecordPanels.Where(p => p.IsInSyncList).ToList(); }
        }

        public bool IsSyncPlay
        {
            get { return SyncPanelList.Any(); }
        }

        /// <summary>
        /// The play state of the synchronised panels: that of the first one.
        /// </summary>
        public PlayInfo SyncPlayInfo
        {
            get { return SyncPanelList.Select(p => p.PlayInfo).FirstOrDefault() ?? new PlayInfo(); }
        }

        public DateTime SyncStartTime
        {
            get { return Records(SyncPanelList).Select(r => r.RealStartTime).DefaultIfEmpty(DateTime.MinValue).Min(); }
        }

        public bool IsHaveRecord
        {
            get { return Records(RecordPanels).Any(); }
        }

        public DateTime MinStartTime
        {
            get { return Records(RecordPanels).Select(r => r.RealStartTime).DefaultIfEmpty(DateTime.MinValue).Min(); }
        }

        public DateTime MaxEndTime
        {
            get { return Records(RecordPanels).Select(r => r.RealEndTime).DefaultIfEmpty(DateTime.MaxValue).Max(); }
        }

        internal RecordInfoManager CurrentPanel { get; set; }

        /// <summary>
        /// The records grouped by camera and storage.
        /// </summary>
        public Dictionary<RecordGroupByEntity, ObservableCollection<RecordInfo>> GroupByRecords(ObservableCollection<RecordDataInfoEntity> records)
        {
            var groups = new Dictionary<RecordGroupByEntity, ObservableCollection<RecordInfo>>();
            foreach (var record in records)
            {
                var info = record.ToRecordInfo();
                var key = new RecordGroupByEntity
                {
                    CameraCode = info.CameraCode,
                    CameraName = info.CameraName,
                    IsShadowDev = info.IsShadowDev,
                    NvrCode = info.NvrCode,
                    StorageType = info.StorageType,
                    IsExDomain = record.CameraInfo.IsExDomain
                };
                ObservableCollection<RecordInfo> group;
                if (!groups.TryGetValue(key, out group))
                {
                    groups[key] = group = new ObservableCollection<RecordInfo>();
                }
                group.Add(info);
            }
            return groups;
        }

        /// <summary>
        /// False when the list holds the same camera's record with the same times.
        /// </summary>
        public bool ExcludeRepeatRecord(ObservableCollection<RecordDataInfoEntity> records, RecordDataInfoEntity record, SearchMethodType searchMethod)
        {
            return !records.Any(r => r.CameraInfo.CameraCode == record.CameraInfo.CameraCode && r.StartTime == record.StartTime && r.EndTime == record.EndTime);
        }

        /// <summary>
        /// The server's record type is kept as it is.
        /// </summary>
        public void ConfirmRecordType(RecordDataInfoEntity record)
        {
            LogService.Debug("Record type " + record.RecordType);
        }

        /// <summary>
        /// Puts the group and its search window into the first free panel and returns its index;
        /// -1 when none is free.
        /// </summary>
        public int AddRecordIntoPanel(RecordGroupByEntity group, ObservableCollection<RecordInfo> records, ReplaySearchEntity search)
        {
            RecordInfoManager panel;
            lock (panelsLock)
            {
                panel = RecordPanels.FirstOrDefault(p => !p.IsInitCameraCode);
                if (panel == null)
                {
                    return -1;
                }
                panel.Load(group, records, search);
            }
            if (RecordsChangedEvent != null)
            {
                RecordsChangedEvent();
            }
            return panel.WndId;
        }

        public int GetRecordInfoCount()
        {
            return Records(RecordPanels).Count();
        }

        public void StopAllPanel()
        {
            RecordPanels.ForEach(p => { p.Stop(true); p.OnStop(); });
        }

        public bool StopSyncPlay(bool closeStream)
        {
            foreach (var panel in SyncPanelList)
            {
                panel.Stop(closeStream);
                panel.OnStop();
            }
            return true;
        }

        public void RefreshSyncPanel(bool restart)
        {
            foreach (var panel in SyncPanelList)
            {
                panel.Refresh();
            }
        }

        public void SetLayout(PlayerLayoutType layout)
        {
            Layout = layout;
            if (WinLayoutChanged != null)
            {
                WinLayoutChanged(layout, false);
            }
        }

        public void SendShowAdnoreEvent()
        {
            IsBusy = true;
        }

        public void SendUnshowAdnoreEvent()
        {
            IsBusy = false;
        }

        public void UpdateLayout()
        {
            RecordPanels.ForEach(p => p.Refresh());
        }

        /// <summary>
        /// Video stand-in: there is no picture to save.
        /// </summary>
        public void LocalSnapshotSingle()
        {
            LogService.Info("Local snapshot of panel " + (CurrentPanel == null ? -1 : CurrentPanel.WndId));
        }

        /// <summary>
        /// Video stand-in: there is no video info window to close.
        /// </summary>
        public void CloseWinVideoInfo()
        {
        }

        internal void RaiseMouseRightButtonDown()
        {
            if (MouseRightButtonDown != null)
            {
                MouseRightButtonDown();
            }
        }

        internal void RaisePanelClear(RecordInfoManager panel)
        {
            if (PanelClearEvent != null)
            {
                PanelClearEvent(panel);
            }
            if (LineStartTimeChanged != null)
            {
                LineStartTimeChanged();
            }
        }

        private static IEnumerable<RecordInfo> Records(IEnumerable<RecordInfoManager> panels)
        {
            return panels.SelectMany(p => p.RecordInfos.ToList()).ToList();
        }
    }

    public class RecordTimeLine : ReplayTimeLine
    {
        public RecordTimeLine()
        {
            LineData = new LineData(this);
        }

        public LineData LineData { get; private set; }
    }

    public class LineData
    {
        private readonly ReplayTimeLine timeLine;

        internal LineData(ReplayTimeLine timeLine)
        {
            this.timeLine = timeLine;
        }

        public LayoutViewModel Layout { get; set; }

        public RecordInfoManager CurrentPanel
        {
            get { return timeLine.CurrentPanel; }
        }

        public PlayInfo PlayInfo
        {
            get { return CurrentPanel == null ? new PlayInfo() : CurrentPanel.PlayInfo; }
        }
    }

    public class PlayInfo
    {
        public ReplayStatusType Status { get; set; }
        public ReplayDirectionType Direction { get; set; }
        public DateTime PlayTime { get; set; }
        public StorageType Storage { get; set; }
    }

    /// <summary>
    /// A panel of the timeline: one camera's records and its play state.
    /// </summary>
    public class RecordInfoManager : NotifyObject
    {
        private readonly ReplayTimeLine timeLine;
        private ReplaySearchEntity search;

        internal RecordInfoManager(int wndId, ReplayTimeLine timeLine)
        {
            WndId = wndId;
            this.timeLine = timeLine;
            PlayInfo = new PlayInfo();
            RecordInfos = new ObservableCollection<RecordInfo>();
            IsEnableVcr = true;
        }

        public event Action<RecordInfoManager> ReplayStartEvent;

        public event Action<RecordInfoManager> ReplayStopEvent;

        public int WndId { get; private set; }

        public WndType WndType { get; set; }

        public string WndNameHead { get; set; }

        public bool IsAddAnalysisResult { get; set; }

        public string CameraCode { get; private set; }

        public string CameraName { get; private set; }

        public string IsShadowDev { get; private set; }

        public StorageType StorageType { get; private set; }

        public bool IsInitCameraCode
        {
            get { return CameraCode != null; }
        }

        public PlayInfo PlayInfo { get; private set; }

        public ObservableCollection<RecordInfo> RecordInfos { get; private set; }

        public bool IsInSyncList { get; set; }

        public TvWallCell TvWallCell { get; set; }

        public bool IsEnableVcr { get; set; }

        public bool IsOnWall { get; set; }

        public bool IsLiteWallMode { get; set; }

        public bool IsShowImageView { get; set; }

        public Visibility IsVisible
        {
            get { return Visibility.Visible; }
        }

        /// <summary>
        /// What the timeline shows of this panel.
        /// </summary>
        public string Summary
        {
            get
            {
                var records = RecordInfos.ToList();
                if (!records.Any())
                {
                    return string.Format("{0}: -", WndId + 1);
                }
                return string.Format("{0}: {1}, {2} x {3:HH:mm:ss} - {4:HH:mm:ss}, {5} {6:HH:mm:ss}", WndId + 1, CameraName, records.Count,
                    records.Min(r => r.RealStartTime).ToLocalTime(), records.Max(r => r.RealEndTime).ToLocalTime(), PlayInfo.Status, PlayInfo.PlayTime.ToLocalTime());
            }
        }

        /// <summary>
        /// Makes this the timeline's current panel; the stand-in has no pane to focus.
        /// </summary>
        public void Selected(bool focus = true)
        {
            timeLine.CurrentPanel = this;
        }

        /// <summary>
        /// Plays from the current time, or from the search window's start (forward) or end
        /// (backward) when stopped; a resume goes on in the last direction.
        /// </summary>
        public void Play(ReplayDirectionType direction, bool isResume = false)
        {
            if (RecordInfos.Count == 0)
            {
                return;
            }
            if (isResume)
            {
                direction = PlayInfo.Direction;
            }
            if (PlayInfo.Status == ReplayStatusType.Stop)
            {
                PlayInfo.PlayTime = WindowTime(direction == ReplayDirectionType.Backward);
            }
            PlayInfo.Direction = direction;
            PlayInfo.Status = direction == ReplayDirectionType.Forward ? ReplayStatusType.Play : ReplayStatusType.Backward;
            Refresh();
            if (ReplayStartEvent != null)
            {
                ReplayStartEvent(this);
            }
        }

        /// <summary>
        /// Holds the picture: the paused state that Resume goes on from.
        /// </summary>
        public void Pause()
        {
            PlayInfo.Status = ReplayStatusType.Push;
            Refresh();
        }

        public void Stop(bool closeStream)
        {
            PlayInfo.Status = ReplayStatusType.Stop;
            Refresh();
        }

        public void OnStop()
        {
            if (ReplayStopEvent != null)
            {
                ReplayStopEvent(this);
            }
        }

        public RecordInfo GetRecordByPlayTime(DateTime playTime)
        {
            return RecordInfos.FirstOrDefault(r => r.RealStartTime <= playTime && playTime <= r.RealEndTime);
        }

        /// <summary>
        /// Stops the panel and empties it.
        /// </summary>
        public void CloseDialog()
        {
            Stop(true);
            OnStop();
            CameraCode = null;
            RecordInfos.Clear();
            Refresh();
            timeLine.RaisePanelClear(this);
        }

        /// <summary>
        /// Video stand-in: there are no thumbnails.
        /// </summary>
        public void CreateRecordThumbnail()
        {
        }

        internal void Load(RecordGroupByEntity group, IEnumerable<RecordInfo> records, ReplaySearchEntity search)
        {
            this.search = search;
            CameraCode = group.CameraCode;
            CameraName = group.CameraName;
            IsShadowDev = group.IsShadowDev;
            StorageType = group.StorageType;
            PlayInfo.Storage = group.StorageType;
            foreach (var record in records)
            {
                RecordInfos.Add(record);
            }
            if (RecordInfos.Count > 0)
            {
                PlayInfo.PlayTime = WindowTime(false);
            }
            Refresh();
        }

        /// <summary>
        /// The start (or end) of the search window, kept inside the records.
        /// </summary>
        private DateTime WindowTime(bool end)
        {
            var first = RecordInfos.Min(r => r.RealStartTime);
            var last = RecordInfos.Max(r => r.RealEndTime);
            var time = search == null ? (end ? last : first) : (end ? search.ToTimeUtc : search.FromTimeUtc);
            return time < first ? first : (time > last ? last : time);
        }

        internal void Refresh()
        {
            RaisePropertyChanged("Summary");
        }
    }

    public class TvWallCell
    {
        public string DecodeID { get; set; }
    }

    public class LayoutViewModel : NotifyObject
    {
        public UseCaseType UseCase { get; set; }

        public bool CanSetOnReplay { get; set; }

        public Action<PlayerLayoutType> SetLayoutAction { get; set; }
    }

    /// <summary>
    /// A record type check box; IsCheckedChange follows every change.
    /// </summary>
    public class RecordTypeCKViewModel : NotifyObject
    {
        public event Action IsCheckedChange;

        public bool IsCanEnabled
        {
            get { return Get(() => IsCanEnabled); }
            set { Set(() => IsCanEnabled, value); }
        }

        public bool IsChecked
        {
            get { return Get(() => IsChecked); }
            set
            {
                if (value == IsChecked)
                {
                    return;
                }
                Set(() => IsChecked, value);
                if (IsCheckedChange != null)
                {
                    IsCheckedChange();
                }
            }
        }

        public bool IsEnableAndUnChecked()
        {
            return IsCanEnabled && !IsChecked;
        }

        public void AllChange(bool isChecked)
        {
            IsChecked = isChecked;
        }
    }

    /// <summary>
    /// The alarm types to search; the platform server stand-in has none, so the list stays empty.
    /// </summary>
    public class ReplayAlarmTypeViewModel : NotifyObject
    {
        public ReplayAlarmTypeViewModel()
        {
            ItemsSource = new ObservableCollection<string>();
        }

        public bool IsCanEnabled { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsGetAllTypes
        {
            get { return true; }
        }

        public ObservableCollection<string> ItemsSource { get; private set; }

        public void SetAllAlarmType()
        {
            IsEnabled = IsCanEnabled;
        }

        public void SetNormalAlarmType()
        {
            IsEnabled = IsCanEnabled;
        }

        public void SetAnalyseAlarmType()
        {
            IsEnabled = IsCanEnabled;
        }

        public void Clear()
        {
            ItemsSource.Clear();
        }

        public List<string> GetAlarmTypeStringList(bool isChecked, bool isAll)
        {
            return new List<string> { string.Join(",", ItemsSource) };
        }
    }
}

namespace JALLATIX.CU.CommonBusiness.MediaPlayer
{
    /// <summary>
    /// Video stand-in: no stream, no overlays; its picture area says so.
    /// </summary>
    public class ReplayPlayer
    {
        private UIElement ocxElement;

        public bool RefreshActivePaneToolbar { get; set; }

        public UIElement OcxElement
        {
            get
            {
                return ocxElement ?? (ocxElement = new Border
                {
                    Background = Brushes.Black,
                    Child = new TextBlock { Text = "No video", Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
                });
            }
        }

        public void AddOcxMessageHandle(object handler)
        {
        }

        public void StartActionLocus(uint wndId)
        {
        }

        public void StartFaceRecognizeLocus(uint wndId)
        {
        }

        public void StartFaceCaptureLocus(uint wndId)
        {
        }

        public void StartPuLocus(uint wndId, string cameraCode)
        {
        }

        public void SetMouseWnd()
        {
        }

        public List<RecordDataInfoEntity> GetServerRecordList(PageInfo pageInfo)
        {
            return RecordSearchBusiness.GetServerRecordList(pageInfo);
        }
    }

    public class TVWallRePlayer : ReplayPlayer
    {
    }
}
