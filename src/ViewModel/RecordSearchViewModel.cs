/*
 * Runs a recorded-video search for one vehicle snapshot and shows the results in a playback
 * window. The constructor builds a ±30 second window around the snapshot time, creates the window
 * and its timeline, and loads the alarm types on a background worker, which turns the search
 * button on. RunSearch starts a task that runs one server query per alarm-type filter, removes
 * duplicate records, groups them by camera and hands off to a completion step. That step, under a
 * lock shared by every instance, loads the groups into timeline panels with ten parallel workers,
 * asks before stopping playback that overlaps, and then shows the window as a modal dialog.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using JALLATIX.CU.CheckPoint.UI;
using JALLATIX.CU.Common;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.CU.CommonBusiness;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Utils;
using ICSharpCode.Core;

namespace JALLATIX.CU.CheckPoint.ViewModel
{
    public class RecordSearchViewModel : IVSViewModelBase
    {
        /// <summary>
        /// Builds the alarm-type list off the UI thread when the constructor starts; its completion
        /// handler is what first turns IsCanStartSearch on.
        /// </summary>
        public BackgroundWorker AlarmTypeInitWorker { get; private set; }
        
        public bool IsOpenPop
        {
            get { return Get(() => IsOpenPop); }

            set { Set(() => IsOpenPop, value); }
        }

        /// <summary>
        /// Stays false from construction until the alarm-type worker finishes with all types
        /// loaded; it is set to false again while a search runs and back to true when the search
        /// ends, whatever the result.
        /// </summary>
        public bool IsCanStartSearch
        {
            get { return Get(() => IsCanStartSearch); }
            private set
            {
                //为了使窗口上的查询按钮变化，强制进行设置
                AlarmTypeViewModel.IsCanEnabled = value;
                PlanRecordCK.IsCanEnabled = value;
                ManualRecordCK.IsCanEnabled = value;
                AlarmRecordCK.IsCanEnabled = value;
                AnalyseRecordCK.IsCanEnabled = value;
                Set(() => IsCanStartSearch, value);
                if (Application.Current != null)
                {
                    // Asks WPF to query every command's CanExecute again, so the search button
                    // picks up the new value without waiting for the next input event.
                    Application.Current.Dispatcher.Invoke(CommandManager.InvalidateRequerySuggested);
                }
            }
        }

        /// <summary>
        /// Holds the de-duplicated records from every query of the last search; the completion step
        /// treats zero items as "no result". ClearSearchResult empties it before each search.
        /// </summary>
        private ObservableCollection<RecordDataInfoEntity> _serverSearchResult;
        private ObservableCollection<RecordDataInfoEntity> ServerSearchResult
        {
            get { return _serverSearchResult; }
            set { _serverSearchResult = value; }
        }

        private ObservableCollection<RecordAlarmInfo> _alarmInfoList;
        private ObservableCollection<RecordAlarmInfo> AlarmInfoList
        {
            get { return _alarmInfoList; }
            set { _alarmInfoList = value; }
        }
       
        private List<RecordLockInfo> _recordLockInfoList;
        private List<RecordLockInfo> RecordLockInfoList
        {
            get { return _recordLockInfoList; }
            set { _recordLockInfoList = value; }
        }

        /// <summary>
        /// Maps each camera and storage type to its records; LoadSearchResult adds one timeline
        /// panel per entry and removes entries whose panels the user chose to keep playing.
        /// </summary>
        private Dictionary<RecordGroupByEntity, ObservableCollection<RecordInfo>> _recordGroups;
        private Dictionary<RecordGroupByEntity, ObservableCollection<RecordInfo>> RecordGroups
        {
            get { return _recordGroups; }
            set { _recordGroups = value; }
        }

        /// <summary>
        /// Raised on the search worker thread after each completion step, while SearchTaskLock is
        /// still held, so it fires only after the modal result window has closed.
        /// </summary>
        public event Action ServerSearchTaskComplete;

        private ReplayTimeLine _timeLine;
        /// <summary>
        /// The setter reads value at once, so a null timeline throws. Each timeline that is
        /// assigned gets the clear handler added for both of its change events and takes the
        /// current alarm-type view model.
        /// </summary>
        public ReplayTimeLine TimeLine
        {
            get { return _timeLine; }
            set
            {
                _timeLine = value;
                _timeLine.RecordsChangedEvent += TimeLinePanelClearEvent;
                _timeLine.LineStartTimeChanged += TimeLinePanelClearEvent;
                _timeLine.AlarmTypeViewModel = AlarmTypeViewModel;
            }
        }

        /// <summary>
        /// Keeps the time bounds in line with the timeline. When records exist, the two setters
        /// work out the bounds from the first start and last end. Otherwise the bounds go back to
        /// the widest range.
        /// </summary>
        private void TimeLinePanelClearEvent()
        {
            IsGetRecord = TimeLine.IsHaveRecord;
            if (IsGetRecord)
            {
                FirstRecordStartTimeUTC = TimeLine.MinStartTime;
                LastRecordEndTimeUTC = TimeLine.MaxEndTime;
            }
            else
            {
                MinStartTime = DateTime.MinValue;
                MaxEndTime = DateTime.MaxValue;
            }
        }

        public SearchMethodType SelectedSearchMethod { get; private set; }
        public StorageType SelectedStorageType { get; private set; }

        public EnumDataCollection<LockOperatorType> LockOperatorTypes { get; private set; }

        public RecordTypeCKViewModel PlanRecordCK
        {
            get { return Get(() => PlanRecordCK); }
            set { Set(() => PlanRecordCK, value); }
        }
        public RecordTypeCKViewModel AlarmRecordCK
        {
            get { return Get(() => AlarmRecordCK); }
            set { Set(() => AlarmRecordCK, value); }
        }
        public RecordTypeCKViewModel ManualRecordCK
        {
            get { return Get(() => ManualRecordCK); }
            set { Set(() => ManualRecordCK, value); }
        }
        public RecordTypeCKViewModel AnalyseRecordCK
        {
            get { return Get(() => AnalyseRecordCK); }
            set { Set(() => AnalyseRecordCK, value); }
        }

        public ReplayAlarmTypeViewModel AlarmTypeViewModel
        {
            get { return Get(() => AlarmTypeViewModel); }
            set { Set(() => AlarmTypeViewModel, value); }
        }

        private ReplayAlarmTypeViewModel _tempAlarmTypeViewModel;
        private ReplayAlarmTypeViewModel TempAlarmTypeViewModel
        {
            get { return _tempAlarmTypeViewModel; }
            set { _tempAlarmTypeViewModel = value; }
        }
        
        private VehicleListEntity _selectedVehicle;
        private VehicleListEntity SelectedVehicle
        {
            get { return _selectedVehicle; }
            set { _selectedVehicle = value; }
        }
        private string _domainCode;
        private string DomainCode
        {
            get { return _domainCode; }
            set { _domainCode = value; }
        }

        private WinPlayReocrd _winPlayVehicleReocrd;
        private WinPlayReocrd WinPlayVehicleReocrd
        {
            get { return _winPlayVehicleReocrd; }
            set { _winPlayVehicleReocrd = value; }
        }

        /// <summary>
        /// Number of camera groups in the last result; set to zero at the start of each completion
        /// step, before the empty check.
        /// </summary>
        public int SearchHasResultCameraCount { get; set; }

        /// <summary>
        /// Any exception here is caught and only its stack trace is logged. Fields assigned after
        /// the failing step stay unset, and methods that use them later will throw.
        /// </summary>
        public RecordSearchViewModel(VehicleListEntity vehicle, string domainCode)
        {
            try
            {
                HasRecord = false;
                IsGetRecord = false;
                
                //Init Record CheckBox ViewModel
                PlanRecordCK = new RecordTypeCKViewModel();
                ManualRecordCK = new RecordTypeCKViewModel();
                AlarmRecordCK = new RecordTypeCKViewModel();
                AnalyseRecordCK = new RecordTypeCKViewModel();
                //checkbox事件定义
                PlanRecordCK.IsCheckedChange += NormalRecordChecked;
                ManualRecordCK.IsCheckedChange += NormalRecordChecked;
                AlarmRecordCK.IsCheckedChange += AlarmChecked;
                AnalyseRecordCK.IsCheckedChange += AlarmChecked;

                AlarmTypeViewModel = new ReplayAlarmTypeViewModel();
                // The worker starts before the timeline is assigned; its completion handler checks
                // TimeLine for null because of this ordering.
                AlarmTypeInitWorker = new BackgroundWorker();                       //从服务器取得所有报警类型数据在后台执行
                AlarmTypeInitWorker.WorkerSupportsCancellation = true;
                AlarmTypeInitWorker.DoWork += AlarmTypeInitWorkerOnDoWork;
                AlarmTypeInitWorker.RunWorkerCompleted += AlarmTypeInitWorkerOnRunWorkerCompleted;
                AlarmTypeInitWorker.RunWorkerAsync();

                //共通部分

                SelectedSearchMethod = SearchMethodType.BothServerSearch;
                SelectedStorageType = StorageType.ReplayServer;

                SelectedVehicle = vehicle;
                DomainCode = domainCode;

                MinStartTime = DateTime.MinValue;
                MaxEndTime = DateTime.MaxValue;
                // SnapTime must match the exact 17-digit format, or ParseExact throws into the
                // catch below. For a snapshot at 12:00:00.000, the window runs from 11:59:30 to
                // 12:00:30.
                StartTime = DateTime.ParseExact(vehicle.SnapTime, "yyyyMMddHHmmssfff", System.Threading.Thread.CurrentThread.CurrentCulture).AddSeconds(-30);
                EndTime = DateTime.ParseExact(vehicle.SnapTime, "yyyyMMddHHmmssfff", System.Threading.Thread.CurrentThread.CurrentCulture).AddSeconds(30);


                ServerSearchResult = new ObservableCollection<RecordDataInfoEntity>();
                AlarmInfoList = new ObservableCollection<RecordAlarmInfo>();
                RecordLockInfoList = new List<RecordLockInfo>();
                RecordGroups = new Dictionary<RecordGroupByEntity, ObservableCollection<RecordInfo>>();

                WinPlayVehicleReocrd = new WinPlayReocrd();
                WinPlayVehicleReocrd.Title = vehicle.TollGateName;
                // Assigning through the property subscribes the clear handler and passes on the
                // current alarm-type view model.
                TimeLine = WinPlayVehicleReocrd.ViewModel.TimeLine;
            }
            catch (Exception exception)
            {
                LogService.Error(exception.StackTrace);
            }
        }
        
        //当服务端查询结束后(所有任务)
        private static object SearchTaskLock = new object();
        private void OnServerSearchTaskComplete()
        {
            // The lock is static, so completion steps from every instance run one at a time, and
            // the event is raised only after the step has finished.
            lock (SearchTaskLock)
            {
                ServerSearchTaskCompleteProcess();
                if (ServerSearchTaskComplete != null)
                {
                    ServerSearchTaskComplete();
                }
            }
        }
        /// <summary>
        /// Runs on the search task's thread. Every path, including the exception path, sets
        /// IsCanStartSearch back to true through the dispatcher.
        /// </summary>
        private void ServerSearchTaskCompleteProcess()
        {
            try
            {
                SearchHasResultCameraCount = 0;                   //计算有条件的摄像头数

                //无查询结果情况
                if (ServerSearchResult.Count == 0)
                {      
                    // An empty result shows a hint and turns the search button back on; the
                    // collections are then cleared and no window is shown.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBoxDialog.ShowMessage(StringExtensions.FindResource("SearchRecordResultEmptyHint"), "Hint");                //查询结果为空
                        IsCanStartSearch = true;                                                        //查询按钮可用
                    });
                    ClearSearchResult();
                    return;
                }

                //有查询结果情况
                HasRecord = true;

                // ServerSearchTaskProcess normally fills RecordGroups already; this step groups
                // the raw results only when that did not happen.
                if (RecordGroups.Count == 0 && ServerSearchResult.Count > 0)
                {
                    RecordGroups = TimeLine.GroupByRecords(ServerSearchResult);
                }

                SearchHasResultCameraCount = RecordGroups.Count;

                // Loading runs under the timeline's panel lock, so panel assignment cannot
                // interleave with other code that takes the same lock.
                lock (TimeLine.PanelLock)
                {
                    LoadSearchResult();
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsCanStartSearch = true;                                   //查询按钮可用
                    });
                }

                // ShowDialog is modal and Invoke waits for it to return, so this worker thread,
                // and the static SearchTaskLock it holds, stay blocked until the user closes the
                // window.
                Application.Current.Dispatcher.Invoke(() => WinPlayVehicleReocrd.ShowDialog());
            }
            catch (Exception exception)
            {
                // Any failure during grouping, loading or showing the window drops the partial
                // results, tells the timeline to close what SendShowAdnoreEvent opened, and warns
                // the user.
                LogService.Error(exception);
                ClearSearchResult();
                TimeLine.SendUnshowAdnoreEvent();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsCanStartSearch = true;                                   //查询按钮可用
                    MessageBoxDialog.ShowWarning(StringExtensions.FindResource("RecordSearchOccurException"));           //录像查询发生异常,请重新操作。
                });
            }
        }

        /// <summary>
        /// Empties all four result collections in place, so references that other code holds to
        /// them still see the cleared state.
        /// </summary>
        private void ClearSearchResult()
        {
            ServerSearchResult.Clear();
            AlarmInfoList.Clear();
            RecordGroups.Clear();
            RecordLockInfoList.Clear();
        }

        /// <summary>
        /// The view model built on the worker is swapped in, and searching enabled, only when it
        /// reports that all types were fetched. If it did not, the initial view model stays in use
        /// and the search button remains disabled.
        /// </summary>
        private void AlarmTypeInitWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            if (Application.Current != null && TempAlarmTypeViewModel.IsGetAllTypes)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AlarmTypeViewModel = TempAlarmTypeViewModel;
                    
                    if (TimeLine != null)
                    {
                        TimeLine.AlarmTypeViewModel = AlarmTypeViewModel;
                    }
                    IsCanStartSearch = true;
                });
            }
        }
        /// <summary>
        /// Only creates the view model here; per the constructor's comment, building it is what
        /// fetches the alarm types from the server, so that work stays off the UI thread.
        /// </summary>
        private void AlarmTypeInitWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            TempAlarmTypeViewModel = new ReplayAlarmTypeViewModel();
        }

        /// <summary>
        /// Must run after construction has succeeded, because it uses the timeline, the vehicle and
        /// the result collections. The search itself runs on a separate task, and this method
        /// returns at once.
        /// </summary>
        public void RunSearch()
        {
            LogService.Info("RunSearch***");
            ClearSearchResult();
            IsCanStartSearch = false;

            StartTime = StartTime;
            // Closes the dialog of panel index 0, so the timeline must have at least one panel.
            TimeLine.RecordPanels[0].CloseDialog();
            
            // The camera code joins the vehicle's IPCCode and the domain code with '#', for
            // example "A1" and "D" give "A1#D".
            var camera = new RecordCameraEntity { CameraCode = SelectedVehicle.IPCCode + "#" + DomainCode, CameraName = SelectedVehicle.TollGateName };
            Task task = new Task(() => ServerSearchTaskProcess(camera));
            task.Start();
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public bool IsGetRecord { get; set; }
        public bool HasRecord { get; set; }

        private DateTime _firstRecordStartTimeUTC;
        /// <summary>
        /// Each assignment, even of the same value, sets MaxEndTime to local midnight of the first
        /// record's day plus 30 days. A first record at 15:20 local on day D gives midnight at the
        /// start of D+30.
        /// </summary>
        private DateTime FirstRecordStartTimeUTC
        {
            get
            {
                return _firstRecordStartTimeUTC;
            }
            set
            {
                if (_firstRecordStartTimeUTC != value)
                {
                    _firstRecordStartTimeUTC = value;
                }
                DateTime tempTime = _firstRecordStartTimeUTC.ToLocalTime();
                tempTime = tempTime.Date;
                MaxEndTime = tempTime.AddDays(30);
            }
        }
        private DateTime _lastRecordEndTimeUTC;
        /// <summary>
        /// Each assignment sets MinStartTime so that the range covers the 30 calendar days ending
        /// on the day of the last recorded moment.
        /// </summary>
        private DateTime LastRecordEndTimeUTC
        {
            get
            {
                return _lastRecordEndTimeUTC;
            }
            set
            {
                if (_lastRecordEndTimeUTC != value)
                {
                    _lastRecordEndTimeUTC = value;
                }
                DateTime tempTime = _lastRecordEndTimeUTC.ToLocalTime();
                // An end at exactly local midnight belongs to the day before. So midnight of D
                // gives D−30, and 10:00 on D gives midnight of D−29; both leave 30 full days.
                if (tempTime == tempTime.Date)
                {
                    MinStartTime = tempTime.AddDays(-30);
                }
                else
                {
                    MinStartTime = tempTime.Date.AddDays(-29);
                }
            }
        }

        /// <summary>
        /// Both the server query and the replay entity build their time fields from these UTC
        /// values, so they always share the same window.
        /// </summary>
        public DateTime StartTimeUTC
        {
            get
            {
                return StartTime.ToDstUtcTime(true);
            }
        }
        public DateTime EndTimeUTC
        {
            get
            {
                return EndTime.ToDstUtcTime(false);
            }
        }

        private DateTime MinStartTime { get; set; }
        private DateTime MaxEndTime { get; set; }

        /// <summary>
        /// Sets the alarm-type list to match the two alarm checkboxes. Both checked loads every
        /// type. Alarm alone loads every type but locks the list on a storage server, and loads the
        /// normal types on the replay server. Analyse alone loads the analyse types. Neither clears
        /// and disables the list. It then applies the rule that keeps at least one record type
        /// checked.
        /// </summary>
        public void AlarmChecked()
        {
            if (AlarmRecordCK.IsChecked && AnalyseRecordCK.IsChecked)
            {
                AlarmTypeViewModel.SetAllAlarmType();
            }
            else if (AlarmRecordCK.IsChecked && !AnalyseRecordCK.IsChecked)
            {
                if (SelectedStorageType == StorageType.StorageServer)
                {
                    AlarmTypeViewModel.SetAllAlarmType();
                    AlarmTypeViewModel.IsEnabled = false;
                }
                else
                {
                    AlarmTypeViewModel.SetNormalAlarmType();
                }
            }
            else if (!AlarmRecordCK.IsChecked && AnalyseRecordCK.IsChecked)
            {
                AlarmTypeViewModel.SetAnalyseAlarmType();
            }
            else
            {
                AlarmTypeViewModel.Clear();
                AlarmTypeViewModel.IsEnabled = false;
            }
            NormalRecordChecked();
        }
        /// <summary>
        /// When every checkbox that counts for the current storage type reports
        /// IsEnableAndUnChecked, the manual box is checked again, so one record type is always
        /// selected. The storage-server branch does not look at the analyse box.
        /// </summary>
        private void NormalRecordChecked()
        {
            if (SelectedStorageType == StorageType.ReplayServer)                //查询平台
            {
                if (AlarmRecordCK.IsEnableAndUnChecked() &&
                    AnalyseRecordCK.IsEnableAndUnChecked() &&
                    ManualRecordCK.IsEnableAndUnChecked() &&
                    PlanRecordCK.IsEnableAndUnChecked())
                {
                    ManualRecordCK.AllChange(true);
                }
            }
            else if (SelectedStorageType == StorageType.StorageServer)   //查询存储服务器
            {
                if ( ManualRecordCK.IsEnableAndUnChecked() &&
                     PlanRecordCK.IsEnableAndUnChecked()&&
                     AlarmRecordCK.IsEnableAndUnChecked())
                {
                    ManualRecordCK.AllChange(true);
                }
            }
        }
        /// <summary>
        /// Returns the same fixed string for every search, whatever the checkboxes hold; both the
        /// server query and the replay entity use it.
        /// </summary>
        private string GetRecordTypes()
        {
            return "111";
        }
        /// <summary>
        /// Always returns at least one string. The single "NONE" marker means the query is sent
        /// with no alarm-type filter.
        /// </summary>
        private List<string> GetAlarmType()
        {
            var tempResult = new List<string>();
            // && binds tighter than ||, so this reads as "both alarm boxes unchecked" or "no alarm
            // types loaded"; either one alone gives the marker.
            if (AnalyseRecordCK.IsChecked == false && AlarmRecordCK.IsChecked == false
                || AlarmTypeViewModel.ItemsSource.Count == 0)
            {
                tempResult.Add("NONE");
                return tempResult;
            }
            return AlarmTypeViewModel.GetAlarmTypeStringList(true, false);
        }
        /// <summary>
        /// Builds one query per alarm-type string. Three strings give three queries with the same
        /// fields and different AlarmTypeList values. Each page asks for up to 5000 records; the
        /// camera code is added later by the caller.
        /// </summary>
        private List<PageInfo> GetServerRecordQueryEntity()
        {
            var tempResult = new List<PageInfo>();
            List<string> tempAlarmTypeList = GetAlarmType();
         
            foreach (string type in tempAlarmTypeList)
            {
                var tempEntity = new PageInfo();
                tempEntity.PageSize = 5000;
                tempEntity.ToIndex = 5000;
                tempEntity.QueryCondition = new QueryCondition();
                List<QueryField> tempList = tempEntity.QueryCondition.QueryFieldList;
                tempList.Add(new QueryField { Field = "QueryType", QueryType = QueryType.Equal, Value = ((int)SelectedSearchMethod).ToString() });
                tempList.Add(new QueryField { Field = "RecordMethod", QueryType = QueryType.Equal, Value = ((int)SelectedStorageType).ToString() });
                tempList.Add(new QueryField { Field = "RecordType", QueryType = QueryType.Equal, Value = GetRecordTypes() });
                tempList.Add(new QueryField { Field = "FromTime", QueryType = QueryType.Equal, Value = StartTimeUTC.ToString("yyyyMMddHHmmss") });
                tempList.Add(new QueryField { Field = "ToTime", QueryType = QueryType.Equal, Value = EndTimeUTC.ToString("yyyyMMddHHmmss") });
                tempList.Add(new QueryField { Field = "OperatorID", QueryType = QueryType.Equal, Value = SingletonObj.LoginInfo.UserId });
                tempList.Add(new QueryField { Field = "OperatorDomain", QueryType = QueryType.Equal, Value = SingletonObj.LoginDomainCode });
                // The "NONE" marker only means no filter; it is never sent as a value.
                if (type != "NONE")
                {
                    tempList.Add(new QueryField { Field = "AlarmTypeList", QueryType = QueryType.Equal, Value = type });
                }
                tempResult.Add(tempEntity);
            }
            return tempResult;
        }

        /// <summary>
        /// Runs on the task from RunSearch. The queries run one after another, their records are
        /// merged into one list with duplicates removed, and the list is grouped before the
        /// completion step runs on this same thread.
        /// </summary>
        private void ServerSearchTaskProcess(RecordCameraEntity camera)
        {
            LogService.Debug("Record Search Vehicle Info: CameraCode is " + camera.CameraCode);
            var serverRecordList = new ObservableCollection<RecordDataInfoEntity>();
            List<PageInfo> entitys = GetServerRecordQueryEntity();
            LogService.Info("entity num is " + entitys.Count);
            foreach (var entity in entitys)
            {
                // Inserted at position 0, so the camera code is the first field of each query.
                entity.QueryCondition.QueryFieldList.Insert(0, new QueryField { Field = "CameraCode", QueryType = QueryType.Equal, Value = camera.CameraCode });
                var result = new List<RecordDataInfoEntity>();

                //获取服务器录像信息
                try
                {
                    result = RecordSearchBusiness.GetServerRecordList(entity); 

                    // On a replay timeline, the player receives the same query object on a
                    // separate task, with its page indices reset to the first 5000 records. Errors
                    // there are only logged and do not affect this search.
                    if (TimeLine.LineType == TimeLineType.Replay)
                    {
                        //预获取
                        var task = new Task(() =>
                        {
                            entity.FromIndex = 1;
                            entity.PageSize = 5000; //若第一次查询没有取完，继续获取。
                            entity.ToIndex = 5000;
                            try
                            {
                                TimeLine.Player.GetServerRecordList(entity);
                            }
                            catch (Exception ex)
                            {
                                LogService.Error(ex);
                            }
                        });
                        task.Start();
                    }
                }
                catch (IVSException ex)       //调用服务器接口产生异常
                {
                    // The error is shown, and the records found by the earlier queries are still
                    // loaded below.
                    Application.Current.Dispatcher.Invoke(() => PopMsgUtils.ShowPopExceptionMsg(ex));
                    // A server error shows a popup and stops the loop. Queries after it are
                    // skipped, and records collected so far still go on to grouping and display.
                    break;
                }

                foreach (RecordDataInfoEntity info in result)
                {
                    LogService.Info("========start:" + info.StartTime + " end:" + info.EndTime + " recordType:" + info.RecordType + "========");
                    info.CameraInfo = camera;
                    TimeLine.ConfirmRecordType(info);
                    // Each record gets the camera and its record type resolved first;
                    // ExcludeRepeatRecord decides, by search method, whether it is new to the
                    // list.
                    if (TimeLine.ExcludeRepeatRecord(serverRecordList, info, SelectedSearchMethod))
                    {
                        serverRecordList.Add(info);
                    }
               }
            }

            // With no records, the completion step runs on the still-empty collections and shows
            // the empty-result hint.
            if (serverRecordList.Count == 0)
            {
                OnServerSearchTaskComplete();
                return;
            }
            var groups = TimeLine.GroupByRecords(serverRecordList);

            // Grouping runs on this thread; both collections are then updated in one dispatcher
            // call, so UI-thread code never sees groups without the matching records.
            if (Application.Current != null)
            {
                //原子操作，对内部成员同时修改得了
                Application.Current.Dispatcher.Invoke(() =>
                    {

                        if (groups != null) RecordGroups.AddRange(groups);
                        ServerSearchResult.AddRange(serverRecordList);
                    });
            }

            // Runs under the static lock and, when there are results, blocks here until the result
            // window closes.
            OnServerSearchTaskComplete();
        }

        //查询结果加载到时间轴
        public int MaxLimitedRecordInfoCount
        {
            // Maximum number of record segments the timeline may hold at once, counting the
            // segments it already has.
            get
            {
                return 20000;
            }
        }

        /// <summary>
        /// Called from the completion step under the panel lock, off the UI thread. Every UI action
        /// goes through Dispatcher.Invoke, and the method waits for its ten loader tasks before it
        /// reports anything.
        /// </summary>
        public void LoadSearchResult()
        {
            //查询结果为空
            if (RecordGroups.Count == 0)
            {
                return;
            }
            int firstPanel = -1;    //用于激活第一个成功加载的轨道
 
            var _success = new ConcurrentDictionary<RecordGroupByEntity, ObservableCollection<RecordInfo>>();//记录添加成功的录像，用于计数等操作
            var _fault = new ConcurrentDictionary<RecordGroupByEntity, ObservableCollection<RecordInfo>>();  //记录添加失败的录像，用于计数等操作
            var successWnd = new ConcurrentBag<int>();                                            //记录添加成功的轨道通道号    
            
            //是否停止在线播放
            bool needRefreshSync = false;                                            //查询的录像在上一次同时回放进行过回放
            var needStopAsyncPanel = new List<RecordInfoManager>();                  //查询的录像在上一次异时回放进行过回放
            bool needRefreshAsync = false;                                           //是否按照选择刷新老的异时回放
            var needRefreshSyncList = new List<RecordInfoManager>();                 //添加到同放的回放通道

            // Finds existing panels for the same camera and storage type. A match in the sync list
            // always marks the sync refresh, but only a sync panel that is still playing is
            // collected. A matching async panel is collected only while it is playing.
            foreach (var one in RecordGroups)
            {
                    //检查重复的通道轨道，然后停止等待加载
                    foreach (var panel in TimeLine.RecordPanels)
                    {
                        if (panel.IsInitCameraCode && panel.CameraCode == one.Key.CameraCode && panel.StorageType == one.Key.StorageType)
                        {
                            if (panel.IsInSyncList)                    //同时
                            {
                                if(panel.PlayInfo.Status != ReplayStatusType.Stop) needRefreshSyncList.Add(panel);
                                needRefreshSync = true;
                            }
                            else   //异时
                            {
                                if (panel.PlayInfo.Status != ReplayStatusType.Stop)
                                {
                                    needStopAsyncPanel.Add(panel);
                                    needRefreshAsync = true;
                                }
                            }

                        }
                    }
 
            }

            //询问停止老的同时回放及播放状态
            if (TimeLine.IsSyncPlay && TimeLine.SyncPlayInfo.Status != ReplayStatusType.Stop && 
                SelectedStorageType == StorageType.ReplayServer && needRefreshSyncList.Count > 0)
            {
                // Declining keeps stopSyncResult true and only clears the refresh flag. Accepting
                // stops sync playback, and if StopSyncPlay fails, the whole load is abandoned
                // before any panel changes.
                bool stopSyncResult = true;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!MessageBoxDialog.AskConfirmOrCancelQuestion(StringExtensions.FindResource("Replay.AddRecordOnSyncPlayHint"), "Hint"))
                    {
                        needRefreshSync = false;
                    }
                    else
                    {
                        stopSyncResult = TimeLine.StopSyncPlay(true);
                    }
                });
                if (!stopSyncResult)
                {
                    return;
                }
            }

            //询问停止老的异时回放
            if (needStopAsyncPanel.Count > 0)
            {
                // Accepting stops each playing async panel. A server error on one panel shows a
                // popup and the loop moves on to the next.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!MessageBoxDialog.AskConfirmOrCancelQuestion(StringExtensions.FindResource("Replay.AddRecordOnPlayHint"), ResourceUtils.GetHintCaption()))
                    {
                        needRefreshAsync = false;
                    }
                    else
                    {
                        foreach (var one in needStopAsyncPanel)
                        {
                            try
                            {
                                one.Stop(true);
                            }
                            catch (IVSException e)
                            {
                                PopMsgUtils.ShowPopExceptionMsg(e);
                            }
                            finally
                            {
                                // OnStop runs even when Stop threw, so the panel's local state
                                // always reaches the stopped state.
                                one.OnStop();
                            }
                        }
                    }
                });
            }

            // When the user keeps sync playback going, the groups for its playing panels are
            // removed, so those panels keep their current records. The removal key is rebuilt from
            // the panel's camera code, name, shadow flag and storage type.
            if (!needRefreshSync)						//老的同放通道不在播放状态
            {
                foreach (RecordInfoManager one in needRefreshSyncList)
                {
                    RecordGroups.Remove(new RecordGroupByEntity { CameraCode = one.CameraCode, CameraName = one.CameraName, IsShadowDev = one.IsShadowDev, StorageType = one.StorageType });
                }
            }

            if (!needRefreshAsync)						        //老的异放通道不在播放状态
            {
                foreach (var one in needStopAsyncPanel)
                {
                    RecordGroups.Remove(new RecordGroupByEntity {CameraCode = one.CameraCode,CameraName = one.CameraName,IsShadowDev = one.IsShadowDev,StorageType = one.StorageType});
                }
            }

            // The flag is cleared before loading, and again after it. SendShowAdnoreEvent opens a
            // state that every later path closes with SendUnshowAdnoreEvent; the early return
            // above happens before it opens.
            TimeLine.IsMustGetFreePanel = false;
            
            TimeLine.SendShowAdnoreEvent();

            //回放录像数量的限定，客户端回放录像数不能大于20000。
            int tempRecordInfoCount = TimeLine.GetRecordInfoCount();
            var tempIsFlowOut = false;
            var insertRecordInfoDcitionary = new Dictionary<RecordGroupByEntity, ObservableCollection<RecordInfo>>();
            // The running total starts at the timeline's current count, and each group is added
            // only while the total stays below the limit. Once the limit is passed, later groups
            // are skipped too, however small. With 15000 existing segments and groups of 3000,
            // 4000 and 500, the totals are 18000 (kept), 22000 and 22500 (both skipped).
            foreach (var one in RecordGroups)
            {
                tempRecordInfoCount += one.Value.Count;
                if (tempRecordInfoCount < MaxLimitedRecordInfoCount)
                {
                    insertRecordInfoDcitionary.Add(one.Key,one.Value);
                }
                else
                {
                    tempIsFlowOut = true;
                }
            }

            // Ten workers drain this queue. A group that throws is only logged and is counted as
            // neither a success nor a failure.
            var queues = new ConcurrentQueue<KeyValuePair<RecordGroupByEntity, ObservableCollection<RecordInfo>>>(insertRecordInfoDcitionary);
            Action act = () =>
            {
                while (true)
                {
                    KeyValuePair<RecordGroupByEntity, ObservableCollection<RecordInfo>> one;
                    if (!queues.TryDequeue(out one))
                    {
                        break;
                    }

                    try
                    {
                        ReplaySearchEntity replaySearchEntity = new ReplaySearchEntity()
                        {
                            CameraInfo = new RecordCameraEntity()
                            {
                                CameraCode = one.Key.CameraCode,
                                CameraName = one.Key.CameraName,
                                IsShadowDev = one.Key.IsShadowDev,
                                NvrCode = one.Key.NvrCode,
                                IsSupportWaterMark = one.Key.IsSupportWaterMark,
                                IsExDomain = one.Key.IsExDomain
                            },
                            FromTimeUtc = this.StartTimeUTC,
                            ToTimeUtc = this.EndTimeUTC,
                            AlarmTypeList = this.GetAlarmType(),
                            RecordType = this.GetRecordTypes(),
                            SearchMethod = this.SelectedSearchMethod,
                            StorageType = this.SelectedStorageType,
                            OperatorId = SingletonObj.LoginInfo.UserId,
                            Mode = ReplaySearchModeType.TimeSearch
                        };

                        LogService.Debug("====Start AddRecordIntoPanel");
                        // Returns the index of the panel that received the group, or -1 when no
                        // panel was free.
                        var result = TimeLine.AddRecordIntoPanel(one.Key, one.Value, replaySearchEntity);
                        LogService.Debug("====End AddRecordIntoPanel");
                        if (result != -1)
                        {
                            _success.TryAdd(one.Key, one.Value);
                            successWnd.Add(result);
                        }
                        else
                        {
                            _fault.TryAdd(one.Key, one.Value);
                        }
                    }
                    catch (Exception e)
                    {
                        LoggingService.Error(e);
                    }
                }
            };

            var tasks = new List<Task>();

            // Ten workers drain one shared queue, so each group is added to a panel exactly once.
            // _success, _fault and successWnd are concurrent collections, since these workers
            // write them at the same time. Task.WaitAll must finish before they are read.
            for (int i = 0; i < 10; i++)
            {
                tasks.Add(new Task(act));
            }

            tasks.ForEach(p => p.Start());
            // The workers use the queue and the shared lists only through concurrent types; the
            // lowest panel index filled is chosen as the one to select afterwards.
            Task.WaitAll(tasks.ToArray());

            if (successWnd.Count > 0)
            {
                firstPanel = successWnd.Min();
            }

            TimeLine.IsMustGetFreePanel = false;

            // The no-free-panel message appears only when every group in RecordGroups failed. If
            // groups were skipped by the limit or threw, the code takes the other branch even with
            // no successes.
            if (_success.Count == 0 && _fault.Count == RecordGroups.Count)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (TimeLine.LineType == TimeLineType.Replay && _fault.Count > 0)
                    {
                        MessageBoxDialog.ShowMessage(StringExtensions.FindResource("Replay.PanelNoFree"), "Hint");  //没有空闲的回放轨道，请先关闭轨道。
                    }
                    else if (TimeLine.LineType == TimeLineType.TimeLine && _fault.Count > 0)
                    {
                        MessageBoxDialog.ShowMessage(StringExtensions.FindResource("TimeLine.PanelNoFree"), "Hint");  //没有空闲的时间轴轨道，请先关闭轨道。
                    }
                });
                TimeLine.SendUnshowAdnoreEvent();
            }
            else
            {
                // On a partial or full success, the code reports partial panel space and any
                // overflow, then works out the 30-day bounds again from the timeline's first start
                // and last end.
                IsGetRecord = TimeLine.IsHaveRecord;

                if (_fault.Count > 0 && _success.Count > 0)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (TimeLine.LineType == TimeLineType.Replay)
                        {
                            MessageBoxDialog.ShowMessage(StringExtensions.FindResource("Replay.PanelSomeFree"), "Hint");  //回放轨道只有部分空闲，多查询出的录像没有显示。
                        }
                        else if (TimeLine.LineType == TimeLineType.TimeLine)
                        {
                            MessageBoxDialog.ShowMessage(StringExtensions.FindResource("TimeLine.PanelSomeFree"), "Hint");  //时间轴轨道只有部分空闲，多查询出的录像没有显示。
                        }
                    });
                }

                if (tempIsFlowOut)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBoxDialog.ShowMessage(string.Format(StringExtensions.FindResource("TimeLine.RecordInfoCountOverflow"),MaxLimitedRecordInfoCount), "Hint");   //回录像段数量超过限制
                    });
                }

                FirstRecordStartTimeUTC = TimeLine.MinStartTime;
                LastRecordEndTimeUTC = TimeLine.MaxEndTime;

                //激活第一个成功加载的轨道
                if (firstPanel != -1)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Selects the first panel filled when it is visible, and panel 0
                        // otherwise.
                        if (TimeLine.RecordPanels[firstPanel].IsVisible == Visibility.Visible)
                        {
                            TimeLine.RecordPanels[firstPanel].Selected(false);
                        }
                        else
                        {
                            TimeLine.RecordPanels[0].Selected(false);
                        }

                        JALLATIX.CU.Common.Utils.Utils.InvalidateRequerySuggested();

                    });
                }
                // SearchCompleteEvent is raised on the UI thread only when at least one group
                // loaded, or when not every group failed.
                if (SearchCompleteEvent != null)
                {
                    Application.Current.Dispatcher.Invoke(SearchCompleteEvent);
                }

                // The sync panels are refreshed only on a replay timeline where the user did not
                // decline the sync prompt, and thumbnails are built only for panels filled in this
                // load that show the image view.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //如果是同放刷新轨道
                    if (TimeLine.LineType == TimeLineType.Replay && TimeLine.IsSyncPlay && needRefreshSync)
                    {
                        TimeLine.RefreshSyncPanel(false);
                    }

                    foreach (var one in successWnd)
                    {
                        if(TimeLine.RecordPanels[one].IsShowImageView)
                            TimeLine.RecordPanels[one].CreateRecordThumbnail();
                    }
                    TimeLine.UpdateLayout();
                });   
                
                TimeLine.SendUnshowAdnoreEvent();
            }
        }

        
        /// <summary>
        /// Raised on the UI thread by LoadSearchResult after panels are loaded and the first one is
        /// selected, before the layout update.
        /// </summary>
        public event Action SearchCompleteEvent;
    }
}
