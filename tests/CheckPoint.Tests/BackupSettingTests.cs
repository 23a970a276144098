/*
 * Drives the backup tab's left and right view models and the camera tree against the in-memory
 * server store, checking what the right pane shows and what the business layer has stored. Each
 * test gets a new store from the constructor: three cameras and stored settings for the first and
 * third only. Selection changes reach the left model through the handler wired there. Tests read
 * back saved data through MetadataBusiness rather than the view models. Parallel runs are turned
 * off because the tests replace the static PlatformServer.Store and set the static
 * MessageBoxDialog.Answer, so concurrent tests would overwrite each other's state.
 */
using System.Linq;
using JALLATIX.CU.CheckPoint.ViewModel;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CheckPoint.Tests
{
    /// <summary>
    /// The backup tab: its two panes joined through the messenger and the camera tree, as the
    /// left control joins them.
    /// </summary>
    public class BackupSettingTests
    {
        private readonly CameraTreeSuiteViewModel tree;
        private readonly CtrlBackupSettingLeftViewModel left = new CtrlBackupSettingLeftViewModel();
        private readonly CtrlBackupSettingRightViewModel right = new CtrlBackupSettingRightViewModel();

        public BackupSettingTests()
        {
            // xUnit builds a new instance of this class for every test, so every test starts from
            // this store and not from whatever an earlier test saved.
            PlatformServer.Store = new ServerStore();
            PlatformServer.Store.Cameras.Add(new ServerCamera { CameraCode = "cam1#d1", CameraName = "Gate 1", DeviceCode = "cam1$1", IMGType = 2 });
            PlatformServer.Store.Cameras.Add(new ServerCamera { CameraCode = "cam2#d1", CameraName = "Gate 2", DeviceCode = "cam2$1", IMGType = 2 });
            // cam2 has no stored setting, so it is the camera for the default and save tests. cam3
            // has IMGType 0, so it is the camera for the picture-type rule.
            PlatformServer.Store.Cameras.Add(new ServerCamera { CameraCode = "cam3#d1", CameraName = "Gate 3", DeviceCode = "cam3$1", IMGType = 0 });
            PlatformServer.Store.BackupSettings.Add(new MetadataInfoEntity { CameraCode = "cam1#d1", MetadataTTL = 30, IsSaveImage = 1 });
            PlatformServer.Store.BackupSettings.Add(new MetadataInfoEntity { CameraCode = "cam3#d1", MetadataTTL = 60, IsSaveImage = 1 });
            tree = new CameraTreeSuiteViewModel();
            left.ViewModel = tree;
            // This mirrors the left control's own wiring: the backup info of the newly selected
            // camera is loaded first, then that item is remembered as the selected one.
            tree.Tree.SelectedSingleItemChanged += (sender, e) =>
            {
                left.GetBackupInfo(e.NewItem as CameraTreeItemViewModel);
                left.BackSelectedSingleItem = e.NewItem;
            };
            // A test that answers the dialog leaves this static set, so it is reset here before
            // each test.
            MessageBoxDialog.Answer = null;
        }

        private void Select(string cameraCode)
        {
            // Single throws if the code is missing from the tree or appears twice. The tests
            // expect this assignment to go through the SelectedSingleItemChanged handler wired in
            // the constructor.
            tree.Tree.SelectedItem = tree.Tree.Items.Single(c => c.CameraCode == cameraCode);
        }

        [Fact]
        public void SelectingACameraShowsItsStoredSetting()
        {
            Select("cam1#d1");

            Assert.Equal(30, right.MetadataTTL);
            Assert.Equal(IsSaveImageEnum.IsSave, right.IsSaveImage);
            Assert.True(right.RadioButtonIsEnabled);
            Assert.True(right.InfoGridIsEnabled);
            Assert.False(right.IsViewModelModified);
        }

        [Fact]
        public void ClearingTheSelectionDisablesTheRightPaneAndCopy()
        {
            Select("cam1#d1");

            tree.Tree.SelectedItem = null;

            Assert.False(right.InfoGridIsEnabled);
            // 365 is the value the right pane falls back to when there is nothing to show. It is
            // the same default a camera without a stored setting gets.
            Assert.Equal(365, right.MetadataTTL);
            Assert.False(left.CopyBackupInfo.CanExecute(null));
        }

        [Fact]
        public void ACameraWithoutSettingShowsTheDefaults()
        {
            Select("cam1#d1");
            Select("cam2#d1");

            Assert.Equal(365, right.MetadataTTL);
            Assert.Equal(IsSaveImageEnum.NotSave, right.IsSaveImage);
        }

        [Fact]
        public void AChannelWithoutPictureTypeForcesNotSaving()
        {
            Select("cam3#d1");

            Assert.Equal(60, right.MetadataTTL);
            Assert.Equal(IsSaveImageEnum.NotSave, right.IsSaveImage);
            Assert.False(right.RadioButtonIsEnabled);
        }

        [Fact]
        public void SaveStoresTheSettingAndMakesItTheCopySource()
        {
            Select("cam2#d1");
            // Save is unavailable right after loading, before any edit.
            Assert.False(right.SaveBackupInfo.CanExecute(null));

            right.MetadataTTL = 90;
            right.MetadataTTLChanged();
            right.IsSaveImage = IsSaveImageEnum.IsSave;
            right.SaveBackupInfo.Execute(null);

            var stored = MetadataBusinessStored("cam2#d1");
            Assert.Equal(90, stored.MetadataTTL);
            // The entity stores IsSave as 1, just as cam1's seeded setting with IsSaveImage 1
            // loads as IsSave.
            Assert.Equal(1, stored.IsSaveImage);
            Assert.False(right.IsViewModelModified);
            var fresh = new CtrlBackupSettingLeftViewModel();
            // A left model made after the first save cannot copy yet. Copy becomes available only
            // after a save made while that model exists, so the source is taken from saves rather
            // than read when the model is built.
            Assert.False(fresh.CopyBackupInfo.CanExecute(null));
            right.MetadataTTL = 91;
            right.MetadataTTLChanged();
            right.SaveBackupInfo.Execute(null);
            Assert.True(fresh.CopyBackupInfo.CanExecute(null));
        }

        [Fact]
        public void SaveRefusesKeepDaysOutOfRange()
        {
            Select("cam2#d1");
            // 0 lies outside the allowed keep days, so the save must not reach the store.
            right.MetadataTTL = 0;
            right.MetadataTTLChanged();

            right.SaveBackupInfo.Execute(null);

            Assert.Null(MetadataBusinessStored("cam2#d1"));
            Assert.True(right.IsViewModelModified);
            // The indexer gives the validation message for a property; a non-null value means
            // MetadataTTL is in error.
            Assert.NotNull(right["MetadataTTL"]);
        }

        [Fact]
        public void SaveReportsAServerErrorAndKeepsTheEdit()
        {
            Select("cam2#d1");
            // With the camera gone from the store, the server side fails the save, and the error
            // message is expected to name the camera code.
            PlatformServer.Store.Cameras.RemoveAll(c => c.CameraCode == "cam2#d1");
            right.MetadataTTL = 90;
            right.MetadataTTLChanged();

            right.SaveBackupInfo.Execute(null);

            Assert.Contains("cam2#d1", MessageBoxDialog.LastMessage);
            Assert.True(right.IsViewModelModified);
            Assert.Null(MetadataBusinessStored("cam2#d1"));
        }

        [Fact]
        public void CancelAnsweredYesBringsBackTheLoadedValues()
        {
            Select("cam1#d1");
            right.MetadataTTL = 5;
            right.IsSaveImage = IsSaveImageEnum.NotSave;
            // Answering no to the cancel question keeps the edit, so TTL stays 5.
            MessageBoxDialog.Answer = false;
            right.CancleBackupInfo.Execute(null);
            Assert.Equal(5, right.MetadataTTL);

            MessageBoxDialog.Answer = true;
            // Answering yes restores the values loaded for cam1 (30 days, IsSave). Nothing is then
            // left to cancel.
            right.CancleBackupInfo.Execute(null);

            Assert.Equal(30, right.MetadataTTL);
            Assert.Equal(IsSaveImageEnum.IsSave, right.IsSaveImage);
            Assert.False(right.CancleBackupInfo.CanExecute(null));
        }

        [Fact]
        public void CopyModeChecksTheSourceAndLocksTheRightPane()
        {
            Select("cam1#d1");
            // Paste needs copy mode, so it is unavailable here.
            Assert.False(left.PasteBackupInfo.CanExecute(null));

            left.CopyChBoxIsChecked = true;
            left.CopyBackupInfo.Execute(null);

            Assert.True(tree.ShowCheckBox);
            var source = tree.Tree.Items.Single(c => c.CameraCode == "cam1#d1");
            Assert.True(source.IsChecked && source.IsCheckReadOnly);
            Assert.False(right.InfoGridIsEnabled);
            Assert.True(left.PasteBackupInfo.CanExecute(null));
            // With no cameras checked as targets besides the read-only source, there is nothing to
            // paste into.
            tree.ClearSelected();
            Assert.False(left.PasteBackupInfo.CanExecute(null));

            left.CopyChBoxIsChecked = false;
            left.CopyBackupInfo.Execute(null);

            Assert.False(tree.ShowCheckBox);
            Assert.False(source.IsCheckReadOnly);
            Assert.True(right.InfoGridIsEnabled);
            // Leaving copy mode re-enables the right pane, which still shows the source camera's
            // 30 days.
            Assert.Equal(30, right.MetadataTTL);
        }

        private static MetadataInfoEntity MetadataBusinessStored(string cameraCode)
        {
            // This reads the business layer directly, bypassing both view models. The tests use
            // null here to mean no setting is stored for the camera.
            return JALLATIX.CU.CheckPointBusiness.MetadataBusiness.GetBackupInfo(cameraCode);
        }
    }
}
