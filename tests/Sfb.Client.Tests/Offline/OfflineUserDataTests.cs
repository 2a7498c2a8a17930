/*
 * Checks how offline user packages are stored, named, validated and merged. Package, Step and
 * Order build an OfflineData for one user with a fixed computer and a fresh SyncId; steps belong
 * to training 7 and are stamped in minutes after the fixed Now, and orders belong to course 70.
 * One test runs the USB store in a separate AppDomain whose base is a copy of the program. The
 * others call OfflineDataFileHelper and OfflineUserDataHelper directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommonLib.Enums;
using Sfb.Shared.Offline;
using Sfb.Shared.Offline.Helper;
using Sfb.Shared.Offline.Progress;
using Sfb.Shared.Offline.User;
using Xunit;

namespace Sfb.Client.Tests.Offline
{
    public class OfflineUserDataTests
    {
        /// <summary>
        /// A fixed UTC instant keeps every timestamp and every minute difference below
        /// reproducible.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A null importedAt gives a package that is not imported, like an activation request or a
        /// stick's package.
        /// </summary>
        private static OfflineData Package(string user, DateTime? importedAt, string password = "pw")
        {
            var data = new OfflineData { ImportedAt = importedAt, ComputerID = "C1", SyncId = Guid.NewGuid() };
            data.User.Username = user;
            data.User.Password = password;
            return data;
        }

        private static StepProgressData Step(int oid, int minutes, DateTime? end = null)
        {
            return new StepProgressData { StepOid = oid, TrainingOid = 7, ProgressStatus = Status.InProgress, TimeStamp = Now.AddMinutes(minutes), End = end };
        }

        private static OrderData Order(int trainingOid, params StepProgressData[] steps)
        {
            return new OrderData { Training = new TrainingData { TrainingOid = trainingOid, CourseOid = 70 }, TrainingProgress = new List<StepProgressData>(steps) };
        }

        // The USB stick as the program sees it: the program in <stick>/app, the packages in <stick>/users.
        [Fact]
        public void UsbStorePackageIsSavedListedValidatedAndRemoved()
        {
            var stick = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "usb" + Guid.NewGuid().ToString("N")));
            var app = stick.CreateSubdirectory("app");
            // The new domain loads assemblies from its ApplicationBase, so the tested code and
            // this test assembly are copied into app.
            foreach (var assembly in new[] { typeof(OfflineData).Assembly, typeof(OfflineDataFileHelper).Assembly, typeof(OfflineUserDataTests).Assembly })
            {
                File.Copy(assembly.Location, Path.Combine(app.FullName, Path.GetFileName(assembly.Location)));
            }

            stick.CreateSubdirectory("users");
            var domain = AppDomain.CreateDomain("usb", null, new AppDomainSetup { ApplicationBase = app.FullName });
            try
            {
                // UsbLogin runs inside the domain and cannot return values, so it hands its
                // results back through SetData, which are read here with GetData.
                domain.DoCallBack(UsbLogin);
                Assert.Equal(new[] { "OfflineUser_learner.xml" }, (string[])domain.GetData("listed"));
                Assert.True((bool)domain.GetData("valid"));
                Assert.Equal("new password", domain.GetData("password"));
                Assert.Empty(Directory.GetFiles(Path.Combine(stick.FullName, "users")));
            }
            finally
            {
                // The domain is unloaded before the folder is deleted, since the copied assemblies
                // stay in use while the domain lives.
                AppDomain.Unload(domain);
                stick.Delete(true);
            }
        }

        private static void UsbLogin()
        {
            new OfflinePathHelper(true);
            // The package starts with an empty password and gets one before saving, as at a first
            // login on the stick; the outer test expects the loaded copy to carry it.
            var package = Package("learner", null, string.Empty);
            package.Orders.Add(Order(7, Step(1, 0)));
            package.User.Password = "new password";
            OfflineUserDataHelper.SaveUserData(package);
            var files = OfflineUserDataHelper.CheckUserOfflineFiles();
            var loaded = OfflineDataFileHelper.LoadOfflineData<OfflineData>(files[0]);
            AppDomain.CurrentDomain.SetData("listed", Array.ConvertAll(files, Path.GetFileName));
            // No other packages are listed and the usb flag is set, which matches the USB
            // validation case for a package that is neither imported nor requested.
            AppDomain.CurrentDomain.SetData("valid", OfflineUserDataHelper.ValitateUserOfflineData(loaded, new List<OfflineData>(), true));
            AppDomain.CurrentDomain.SetData("password", loaded.User.Password);
            // Removing the package is expected to leave the users folder empty.
            OfflineUserDataHelper.RemoveOfflineUserData(loaded);
        }

        [Fact]
        public void PackageRoundTripKeepsProgressAndFileNamesFollowTheImportState()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            var package = Package("anna.smith@example.com", null);
            package.LastSyncRequestAt = Now;
            package.Orders.Add(Order(7, Step(1, 0, Now), Step(2, 5)));
            try
            {
                OfflineDataFileHelper.SaveOfflineData(package, file);
                var loaded = OfflineDataFileHelper.LoadOfflineData<OfflineData>(file);
                Assert.Equal(package.SyncId, loaded.SyncId);
                Assert.Equal(Now, loaded.LastSyncRequestAt);
                // End survives the round trip both when it is set and when it is null.
                Assert.Equal(new DateTime?[] { Now, null }, loaded.Orders[0].TrainingProgress.ConvertAll(s => s.End).ToArray());

                // For truncated XML, the loader returns null when called with false and throws by
                // default; ThrowsAny also accepts exceptions derived from
                // InvalidOperationException.
                File.WriteAllText(file, "<OfflineData><User>");
                Assert.Null(OfflineDataFileHelper.LoadOfflineData<OfflineData>(file, false));
                Assert.ThrowsAny<InvalidOperationException>(() => OfflineDataFileHelper.LoadOfflineData<OfflineData>(file));
            }
            finally
            {
                File.Delete(file);
            }

            // The file name changes once ImportedAt is set, yet the user name can be parsed back
            // from both names; a name of another pattern gives null.
            var request = OfflineUserDataHelper.ComposeFileName(package);
            package.ImportedAt = Now;
            var imported = OfflineUserDataHelper.ComposeFileName(package);
            Assert.NotEqual(request, imported);
            Assert.Equal(package.User.Username, OfflineUserDataHelper.ParseUserNameFromFileName(request));
            Assert.Equal(package.User.Username, OfflineUserDataHelper.ParseUserNameFromFileName(imported));
            Assert.Null(OfflineUserDataHelper.ParseUserNameFromFileName("notes.xml"));
        }

        [Theory]
        [InlineData(true, false, true, "pw", false)] // an activation request waits for the platform's answer
        [InlineData(false, false, false, "pw", false)] // locally only an imported package logs in
        [InlineData(false, true, false, "", false)] // locally there is no way to set a missing password
        [InlineData(false, true, true, "pw", true)]
        [InlineData(true, false, false, "", true)] // a stick's package is not imported and gets its password at the first login
        public void ValidationDecidesWhetherAPackageCanLogIn(bool usb, bool imported, bool requested, string password, bool usable)
        {
            // imported sets ImportedAt to Now and requested sets LastSyncRequestAt to Now. The
            // fourth case, an imported and requested package with a password, is the local case
            // that may log in.
            var package = Package("learner", imported ? Now : (DateTime?)null, password);
            package.LastSyncRequestAt = requested ? Now : (DateTime?)null;
            Assert.Equal(usable, OfflineUserDataHelper.ValitateUserOfflineData(package, new List<OfflineData>(), usb));
        }

        [Fact]
        public void ValidationThrowsForAPackageWithoutUserAndForADuplicateUser()
        {
            // The listed user is spelled Learner, so the duplicate check on learner below is
            // expected to ignore case.
            var listed = new List<OfflineData> { Package("Learner", Now) };
            Assert.Throws<InvalidDataException>(() => OfflineUserDataHelper.ValitateUserOfflineData(null, listed, false));
            Assert.Throws<InvalidDataException>(() => OfflineUserDataHelper.ValitateUserOfflineData(new OfflineData(), listed, false));
            var duplicate = Assert.Throws<InvalidDataException>(() => OfflineUserDataHelper.ValitateUserOfflineData(Package("learner", Now), listed, false));
            Assert.Contains("learner", duplicate.Message);
        }

        [Fact]
        public void SynchronizationKeepsTheNewerProgressOfEachStep()
        {
            var target = Package("learner", Now);
            // Target: step 1 at +30 minutes, step 2 at +0, last step 1, and a linked content path.
            target.Orders.Add(Order(7, Step(1, 30), Step(2, 0)));
            target.Orders[0].LastStep = target.Orders[0].TrainingProgress[0];
            target.Orders[0].OfflineContentDataPath = "linked";
            var source = Package("learner", null);
            // Source: step 1 is older at +10, step 2 is newer at +20 with an end, and there is a
            // new step 3, a new order 8, last step 2 and Paid.
            source.Orders.Add(Order(7, Step(1, 10), Step(2, 20, Now), Step(3, 5)));
            source.Orders.Add(Order(8));
            source.Orders[0].LastStep = source.Orders[0].TrainingProgress[1];
            source.Orders[0].PaymentStatus = PaymentStatus.Paid;

            OfflineUserDataHelper.SyncronizeUserData(target, source);

            var order = target.Orders[0];
            // Step 1 keeps the target's +30 over the source's +10, step 2 takes the source's +20,
            // and step 3 is appended with +5.
            Assert.Equal(new[] { 30, 20, 5 }, order.TrainingProgress.ConvertAll(s => (int)(s.TimeStamp - Now).TotalMinutes).ToArray());
            Assert.Equal(Now, order.TrainingProgress[1].End);
            // The target's last step survives even though the source names step 2, while the
            // payment status comes from the source and the content path stays.
            Assert.Equal(1, order.LastStep.StepOid);
            Assert.Equal(PaymentStatus.Paid, order.PaymentStatus);
            Assert.Equal("linked", order.OfflineContentDataPath);
            Assert.Equal(8, target.Orders[1].Training.TrainingOid);
        }
    }
}
