/*
 * Backs a WPF window that lists the offline user data packages stored on this computer and lets
 * the user create an activation request, import a response package, export a sync package, apply a
 * returned sync package or delete a package. LoadOfflineUsers rebuilds OfflineUsers from the user
 * data store, and every flow that writes files ends by calling it so the list matches what is on
 * disk. Imported files enter through ImportOfflineData_Offline, which classifies the package by
 * which of its timestamps are set and routes it to ImportOfflineData or SyncronizeOfflineData.
 * Both check the package against the matching OfflineUsers entry, the computer ID and the
 * passwords, then save the local store copy and write the package back to the selected file.
 * Failures are logged and shown to the user through HandleError.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using CommonWPFLib.ModelView.Helper;
using CommonWPFLib.ModelView.StatusDialog;
using CommonWPFLib.ModelView.ViewModels;
using CommonWPFLib.Windows;
using Microsoft.Win32;
using Sfb.Shared.Hardware;
using Sfb.Shared.Logging;
using Sfb.Shared.Offline;
using Sfb.Shared.Offline.Helper;
using Sfb.Shared.Offline.User;
using Sfb.Shared.Wpf.ModelView.Views;

#endregion

namespace Sfb.App.Client.ViewModels
{
  /// <summary>
  /// Holds the loaded packages and the current selection, and exposes each operation as an ICommand
  /// property for the view to bind. Owner is the parent window for the password and save dialogs.
  /// </summary>
  public class OfflineUserDataManagementViewModel : BaseViewModel
{
  private readonly Log Log = Log.GetLog<OfflineUserDataManagementViewModel>();



  /// <summary>
  /// Backing list, created on first read of OfflineUsers, so callers never see null.
  /// </summary>
  private ObservableCollection<OfflineData> offlineUsers;



  private OfflineData selectedUser;



  public OfflineUserDataManagementViewModel(CommonWPFLib.ModelView.Controller.IController controller, Window ownerWindow) : base(controller)
{
    Owner = ownerWindow;
}



  private OfflineUserDataManagementViewModel()
    {
 }



#region Properties



  /// <summary>
  /// Lazy creation means LoadOfflineUsers and the username lookups can call Clear, Add and Any
  /// without a null check. The setter raises a change only when the reference differs.
  /// </summary>
  public ObservableCollection<OfflineData> OfflineUsers
  {
    get
    {
    if (offlineUsers == null)
        offlineUsers = new ObservableCollection<OfflineData>();

    return offlineUsers;
  }

    set
    {
      if (offlineUsers == value)
        return;

      offlineUsers = value;
OnPropertyChanged(() => OfflineUsers);
    }
  }



  public OfflineData SelectedUser
  {
    get
    {
  return selectedUser;

}

    set
    {
      if (selectedUser == value)
        return;



      // SelectedUserStatus and SelectedUsersCourses are computed from the selection, so their
      // change notifications are raised here as well to refresh the bound labels.
      selectedUser = value;
      OnPropertyChanged(() => SelectedUser);
      OnPropertyChanged(() => SelectedUserStatus);
      OnPropertyChanged(() => SelectedUsersCourses);

    }
  }



/// <summary>
/// Derives a label from which timestamps are set. The checks run in order and the first match wins.
/// For example, ImportedAt and LastSyncRequestAt both set gives "Sync Requested" even when
/// LastSyncedAt is also set. ImportedAt null with LastSyncRequestAt null gives "Undefined".
/// </summary>
public string SelectedUserStatus
{
    get
  {
    if (SelectedUser == null) return null;

    if (SelectedUser.ImportedAt == null && SelectedUser.LastSyncRequestAt != null)
      return "Export Requeseted";

      if (SelectedUser.ImportedAt != null && SelectedUser.LastSyncRequestAt != null)
        return "Sync Requested";

      if (SelectedUser.ImportedAt != null && SelectedUser.LastSyncedAt == null)
        return "Imported";

      if (SelectedUser.ImportedAt != null && SelectedUser.LastSyncedAt != null)
        return "Syncronized";

    return "Undefined";
}
}

/// <summary>
/// Returns the selected package's own Orders list, or null when nothing is selected.
/// </summary>
public List<OrderData> SelectedUsersCourses
  {
    get
    {
      if (SelectedUser == null) return null;

      return SelectedUser.Orders;
    }
  }

#endregion
      
      
#region RefreshOfflineData



  /// <summary>
  /// Re-reads the data store and replaces the list contents.
  /// </summary>
  public ICommand RefreshOfflineDataCommand => new DelegateCommand(RefreshOfflineData);



  private void RefreshOfflineData()
{
	  LoadOfflineUsers();
}
#endregion


#region Delete Offline Data Command



  /// <summary>
  /// The command can execute only while a package is selected. The method checks again because it
  /// can be reached without the predicate being evaluated.
  /// </summary>
  public ICommand DeleteOfflineDataCommand => new DelegateCommand(DeleteOfflineData, (() => SelectedUser != null));

  private void DeleteOfflineData()
{
	if (SelectedUser == null)
	{
	  Log.Warn("No offline package selected");
	  return;
	}


  var statusText = new StringBuilder();
  statusText.AppendLine("This will remove the selected Offline User Data Package from the System");
  statusText.AppendLine("All user data, like booked courses and training progress will be discarded");
  statusText.AppendLine("It is strongly recommended to syncronize User Data with the Jalvino Platform");
  statusText.AppendLine("in order to ensure Integrity");
  statusText.AppendLine();
  statusText.AppendLine("You can do this by executing the Syncronization in online mode (If available)");
  statusText.AppendLine("or by exporting the User Data for Syncronization in offline mode");
  statusText.AppendLine();
  statusText.AppendLine("Do you really want to remove User data from PC?");
  statusText.Append("ATTENTION! This can not be undone");

  // Only an explicit Yes (true) continues. No or closing the dialog ends the operation.
  var continueDel = StatusDialog.ShowStatusDialog(statusText.ToString(), "Confirm remove User Data", StatusBoxButtons.YesNo, StatusBoxIcons.Question);

  if (continueDel != true)
  {
      Log.Debug("Operation Canceled on user request");
      return;
  }

    Log.Warn("Begin Removing offline User Data from System");

    // Removes the package from the store first and then the same instance from the list. Setting
    // SelectedUser to null then clears the status and course bindings.
    OfflineUserDataHelper.RemoveOfflineUserData(SelectedUser);

  OfflineUsers.Remove(SelectedUser);

  SelectedUser = null;



    #region Import Offline Data

  }
#endregion
  /// <summary>
  /// Applies a response package to a user whose request already exists locally.
  /// ImportOfflineData_Offline calls it only when ImportedAt is null, LastSyncRequestAt and
  /// SyncResponseTimeStamp are set, and the username is already in OfflineUsers.
  /// </summary>
  private void ImportOfflineData(OfflineData offlineData, string fileName)
  {

    // The username match ignores case, so a package for "USER1" matches a stored "user1".
    var storedata = OfflineUsers.FirstOrDefault(r=>r.User.Username.Equals(offlineData.User.Username, StringComparison.InvariantCultureIgnoreCase));
    if (storedata == null)
    {
      HandleError("Could not load reference Data for Offline Data import\r\nfor User: " + offlineData.User.Username);
      return;
    }

    // Compares the package's state fields and computer ID with the stored request. If this
    // combined condition holds, the import is rejected before any file is touched.
    if (storedata.ImportedAt != offlineData.ImportedAt ||
        storedata.LastSyncedAt != offlineData.LastSyncedAt ||
        storedata.LastSyncRequestAt != offlineData.LastSyncRequestAt ||
        (storedata.SyncResponseTimeStamp == offlineData.SyncResponseTimeStamp) ||
        (storedata.ComputerID != offlineData.ComputerID))

    {
      HandleError("Could not import Offline Data Package for User: " + offlineData.User.Username + "\r\nbecause of reference data mismatch");
      return;
    }

    // Plain string comparison of the stored and received passwords. Any difference stops the
    // import.
    if (storedata.User.Password != offlineData.User.Password)
    {
      HandleError("Could not import Offline Data Package for User: " + offlineData.User.Username + "\r\nbecause of Password mismatch");
      
      return;
    }

    


    Log.Debug("Aquiring computers' Id");
    // The ID is recomputed on this machine, so a package whose ComputerID was issued for another
    // computer is refused.
    var computerId = WmiHelper.CalculateComputerID();

    if (offlineData.ComputerID != computerId)
    {
      HandleError("Could not import Offline Data Package for User: " + offlineData.User.Username + "\r\nWrong Licence ID");
      return;
    }

    Log.Debug("Integrity Checks passed, proceed with Import");

    Log.Trace("Integrity Checks Passed, import Data into Data Store" );

    // The import does not create the store directory, unlike NewUserOfflineData_Offline. A missing
    // directory ends the import here.
    if (!Directory.Exists(OfflinePathHelper.Instance.OfflineUsersPath.FullName))
    {
      HandleError("Could not import Offline Data Package for User: " + offlineData.User.Username + "\r\nUser Data store is destroyed");
      return;
    }



      // Resets the sync state so the package counts as freshly imported. With LastSyncedAt null,
      // SelectedUserStatus then shows "Imported".
      offlineData.ImportedAt = DateTime.UtcNow;
      offlineData.LastSyncRequestAt = null;
      offlineData.SyncResponseTimeStamp = null;
      offlineData.LastSyncedAt = null;

    Log.Debug("Saving Imported Data");

    // The updated package goes both to the store and back into the selected file. Importing that
    // same file again gives ImportedAt set and LastSyncRequestAt null, which
    // ImportOfflineData_Offline rejects as already imported.
    OfflineUserDataHelper.SaveUserData(offlineData);



    OfflineDataFileHelper.SaveOfflineData(offlineData, fileName);




    Log.Debug("Deleting Export Request");

    // The path is composed from the stored request entry. It is deleted only if that file exists.
    var expreqfilepath = Path.Combine(OfflinePathHelper.Instance.OfflineUsersPath.FullName, OfflineUserDataHelper.ComposeFileName(storedata));
 
    if (File.Exists(expreqfilepath))
      File.Delete(expreqfilepath);



    // Reloading replaces the list contents with fresh instances read from disk.
    LoadOfflineUsers();


    var statusText = new StringBuilder();
    statusText.AppendLine("Offline User Data import was successfull.");
    statusText.Append("You can now Log in as " + offlineData.User.Username);

    StatusDialog.ShowStatusDialog(statusText.ToString(), "Offline Data Import Successfull", StatusBoxButtons.OK, StatusBoxIcons.Info);

 

  }



  




#endregion

  /// <summary>
  /// Merges a returned sync package into the existing local entry. ImportOfflineData_Offline calls
  /// it when ImportedAt, LastSyncRequestAt and SyncResponseTimeStamp are set, LastSyncedAt is null,
  /// and the username is in OfflineUsers.
  /// </summary>
  private void SyncronizeOfflineData(OfflineData sourceData, string sourcePath)
  {
    Log.Debug("Begin offline Data Syncronization");
    var statText = new StringBuilder();
    statText.AppendLine("Syncronization Data Package was detected");
    statText.AppendLine("this will acomplish the syncronization of user data");
    statText.AppendLine("course booking status and Training progress");
    statText.AppendLine();
    statText.AppendLine("while syncronization you will need to provide");
    statText.AppendLine("both passwords for the just selected syncronization package");
    statText.AppendLine("and also for the already present local data when theese are different");
    statText.AppendLine();
    statText.Append("Do you want to proceed?");


    var continueSync = StatusDialog.ShowStatusDialog(statText.ToString(), "Offline Data Syncronization", StatusBoxButtons.YesNo, StatusBoxIcons.Question);

    if (continueSync != true)
    {
      Log.Debug("Operation Canceled on user request");
      return;
    }




    // A sync package must carry a request time, a response time, a user and a creation time. This
    // check runs before User.Username is read below.
    if (sourceData.LastSyncRequestAt == null || sourceData.SyncResponseTimeStamp == null || sourceData.User==null || sourceData.CreationTimeStamp == null)
    { 
      HandleError("Syncronization package is corrupted, please contact Jalvino in order to resolve the problem");
      return;
    }


    Log.Debug("Aquiring computers' Id");
    var computerId = WmiHelper.CalculateComputerID();

    // Same machine check as the import path. A package bound to another computer ID is refused.
    if (sourceData.ComputerID != computerId)
    {
      HandleError("Could not import Offline Data Package for User: " + sourceData.User.Username + "\r\nWrong Licence ID");
      return;
    }

    Log.Debug("Offline Sync package is valid check consistency");

    // The local entry is found by username, ignoring case. Without one there is nothing to merge
    // into.
    var targetData = OfflineUsers.FirstOrDefault(os => os.User.Username.Equals(sourceData.User.Username, StringComparison.InvariantCultureIgnoreCase));
    
    if (targetData == null)
    {
      HandleError("No corresponding User Data found in the datastore while syncronization");
      return;
    }

    // A differing SyncId is only logged. The sync still continues.
    if (targetData.SyncId != sourceData.SyncId)
    {
      Log.Warn("Syncroniaztion id mismatch for user: " + sourceData.User.Username);
    }

    
    Log.Debug("Checking passwords of the data packages");


    // The source package's password is always asked for. The local package's password is asked for
    // only when the two stored passwords differ, so identical passwords mean a single prompt.
    if (!SyncronizeOfflineData_PasswordCheck(sourceData))
    {
      Log.Debug("Canceled on users request");
      return;
    }

    if (targetData.User.Password != sourceData.User.Password)
    {
      Log.Debug("Password mismatch in the Packages, target pass validation needed");
      if (!SyncronizeOfflineData_PasswordCheck(targetData,"Please provide password to the local data Package"))
      {
        Log.Debug("Canceled on users request");
        return;
      }
    }




    try
    {
      Log.Debug("Password checks passed, continue with user data Syncronization");

      // An exception from the merge is shown and ends the sync before any timestamp is set or any
      // file is saved.
      OfflineUserDataHelper.SyncronizeUserData(targetData, sourceData);
    }
    catch (Exception e)
    {
      HandleError("Error Occured while Syncronizing Data Objects\r\nMessage: " + e.Message);
      return;
    }

      
    
    // Marks the local entry as synced, clears its pending request and takes over the response
    // timestamp. The source gets the same LastSyncedAt, so the file written below, if selected
    // again, is routed to the "already syncronized" error.
    targetData.LastSyncedAt = DateTime.UtcNow;

    targetData.LastSyncRequestAt = null;

    targetData.SyncResponseTimeStamp = sourceData.SyncResponseTimeStamp;
    sourceData.LastSyncedAt = targetData.LastSyncedAt;

    Log.Debug("Syncronization Complete, save DataFiles");


    // This check comes after the in-memory changes. If the store directory is gone, nothing is
    // saved and the list is not reloaded.
    if (!Directory.Exists(OfflinePathHelper.Instance.OfflineUsersPath.FullName))
    {
      HandleError("Can not access DataStore Directory");
      return;
    }

    sourceData.ImportedAt = DateTime.UtcNow;


    // The merged local entry goes to the store. The source package is written back to the file it
    // was loaded from.
    OfflineUserDataHelper.SaveUserData(targetData);

    //export data path
    OfflineDataFileHelper.SaveOfflineData(sourceData,sourcePath);
    LoadOfflineUsers();

    var statusText = new StringBuilder();
    statusText.AppendLine("Offline User Data Syncronization was successfull.");
    statusText.Append("You can now Log in as " + sourceData.User.Username);

    StatusDialog.ShowStatusDialog(statusText.ToString(), "Offline Data Import Successfull", StatusBoxButtons.OK, StatusBoxIcons.Info);

  }



  /// <summary>
  /// Repeats the password dialog until the entered password equals the package's stored password
  /// (returns true) or the user confirms cancelling (returns false). A wrong password shows a
  /// message and prompts again. Cancelling and then declining to cancel also prompts again. An
  /// empty or whitespace description falls back to the default text.
  /// </summary>
  private bool SyncronizeOfflineData_PasswordCheck(OfflineData offlineData, string description = "")
  {
    while (true)
    {
      // A new view is created on each pass and disposed when the using block ends.
      using (PasswordEnterAndChangeView passwordView = new PasswordEnterAndChangeView { Owner = Owner })
      {
        if (string.IsNullOrWhiteSpace(description))
          passwordView.ViewModel.Description = "Please enter password for import Package";
        else
          passwordView.ViewModel.Description = description;

        passwordView.ViewModel.IsPasswordChanging = false;

        if (passwordView.ShowDialog() != true)
        {
          StringBuilder statusText = new StringBuilder();
          statusText.AppendLine("You have canceled password check procedure");
          statusText.AppendLine("This causes the opration to be aborted");
          statusText.Append("Dou you really want to cancel password check?");

          var continueCancel = StatusDialog.ShowStatusDialog(statusText.ToString(), "Password check canceled", StatusBoxButtons.YesNo, StatusBoxIcons.Question);
          if (continueCancel == true)
          {
            Log.Debug("Operation Canceled on user request");
            return false;
          }
        }
        else
        {
          // Exact, case-sensitive string comparison against the stored password.
          if (passwordView.ViewModel.Password != offlineData.User.Password)
          {
            var statusText = new StringBuilder();
            statusText.AppendLine("Password you have provided does not match a password of Offline Data Package");
            statusText.Append("Please Provide a valid Password");

            StatusDialog.ShowStatusDialog(statusText.ToString(), "Invalid Password", StatusBoxButtons.OK, StatusBoxIcons.Question);

            continue;
          }

          Log.Debug("Password check complete");
          return true;

        }

        // ReSharper disable once RedundantJumpStatement
        continue;
      }
    }
  }

  private bool ChangeUserPassword(OfflineData offlineData)
  {
    Log.Info("Password change for Offline Data Package requested");

    StringBuilder statusText = new StringBuilder();
    statusText.AppendLine("It is needed to verify the password for the Offline Package");
    statusText.AppendLine("and it is also needed to change it to your own one");
    statusText.AppendLine("Please provide the Package password which yiu have received with");
    statusText.AppendLine("the offline package and change it to you own");


    StatusDialog.ShowStatusDialog(statusText.ToString(), "Password Verification needed", StatusBoxButtons.OK, StatusBoxIcons.Question);

    while (true)
    {
      using (PasswordEnterAndChangeView passwordView = new PasswordEnterAndChangeView {Owner = Owner})
      {
        passwordView.ViewModel.IsPasswordChanging = true;

        if (passwordView.ShowDialog() != true)
        {
          statusText.Clear();
          statusText.AppendLine("You have canceled password changing");
          statusText.AppendLine("This causes the opration to be aborted");
          statusText.Append("Do you really want to cancel password changing?");

          var continueCancel = StatusDialog.ShowStatusDialog(statusText.ToString(), "Password Changing canceled", StatusBoxButtons.YesNo, StatusBoxIcons.Question);
          if (continueCancel == true)
          {
            Log.Debug("Operation Canceled on user request");
            return false;
          }
        }
        else
        {
          if (passwordView.ViewModel.Password != offlineData.User.Password)
          {
            statusText = new StringBuilder();
            statusText.AppendLine("Password you have provided does not match a password of Offline Data Package");
            statusText.AppendLine("Please Provide a valid Password, which you have received with the");
            statusText.Append("Package from your Training Provider");

            StatusDialog.ShowStatusDialog(statusText.ToString(), "Invalid Password", StatusBoxButtons.OK, StatusBoxIcons.Question);

            continue;
          }

          Log.Debug("Password cuccessfully canceled");
          offlineData.User.Password = passwordView.ViewModel.PasswordNew;
          return true;

        }

        // ReSharper disable once RedundantJumpStatement
        continue;
      }
    }
  }



  #region NewUserOfflineData

  #region ImportOfflineData_Online



  public ICommand ImportOfflineData_OnlineCommand => new DelegateCommand(ImportOfflineData_Online, (() => { return false; }));

  private void ImportOfflineData_Online()
{
  
}

  #endregion



  #region SyncronizeOfflineData_Online



  public ICommand SyncronizeOfflineData_OnlineCommand => new DelegateCommand(SyncronizeOfflineData_Online, (() => { return false; }));

  private void SyncronizeOfflineData_Online()
{
  
}



  

#endregion


#region NewUserOfflineData_Offline

  


  #region NewUserOfflineData_OfflineCommand



  public ICommand NewUserOfflineData_OfflineCommand => new DelegateCommand(NewUserOfflineData_Offline, (() => { return true; }));



  /// <summary>
  /// Builds an activation request package for a new user on this computer. It saves the package in
  /// the local store and writes it to a file chosen by the user, to be sent off and answered with a
  /// response package.
  /// </summary>
  private void NewUserOfflineData_Offline()
  {
    Log.Info("Begin generating of OfflineData export request");

    var statText = new StringBuilder();
    statText.AppendLine("In order to activate the access to offline content on this computer an authentication request file will be generated.");
    statText.AppendLine("The request is encrypted and contains your computer ID and your Jalvino username and password.");
    statText.AppendLine("This authentication request will be stored in a small file which has to be send via email.");
    statText.AppendLine();
    statText.AppendLine("After sending the authentication file you will receive a synchronistation file from Jalvino");
    statText.AppendLine("which has to be imported via the \"Import\" button.");
    statText.AppendLine("The file contains your course details and your current user progress.");
    statText.AppendLine();
    statText.AppendLine("Do you want to continue?");


    var continueSync = StatusDialog.ShowStatusDialog(statText.ToString(), "Activation of offline content", StatusBoxButtons.YesNo, StatusBoxIcons.Question);

    if (continueSync != true)
    {
      Log.Debug("Canceled on User's requrest");
      return;
    }

    Log.Debug("Aquiring computers' Id");
    // The computer ID is taken once, before the credentials dialog, and goes into the request.
    var computerId = WmiHelper.CalculateComputerID();


    string username = null;string password = null;

    using (PasswordEnterAndChangeView passwordView = new PasswordEnterAndChangeView {Owner = Owner})
    {
      passwordView.ViewModel.IsPasswordChanging = false;
      passwordView.ViewModel.IsCredentialsEntering = true;
      passwordView.ViewModel.Description = "Please enter your Username and Password";

      if (passwordView.ShowDialog() != true)
      {
      StringBuilder cancelText = new StringBuilder();
      cancelText.AppendLine("The authentication request has been aborted by the user.");
      var continueCancel = StatusDialog.ShowStatusDialog(cancelText.ToString(), "Authentication request cancelled", StatusBoxButtons.YesNo, StatusBoxIcons.Question);
      if (continueCancel == true)
      {
        Log.Debug("Operation Canceled on user request");
        return;
      }
      // Declining the cancel confirmation restarts the whole method, including the introduction
      // dialog, through a recursive call.
      NewUserOfflineData_Offline();
      return;
      }


      username = passwordView.ViewModel.Username;
      password = passwordView.ViewModel.Password;

    }



    Log.Debug("Checking whether username already exists");
    // A username already in OfflineUsers, ignoring case, cannot be requested again. The sync
    // command is meant for that case.
    if (OfflineUsers.Any(us => us.User.Username.Equals(username, StringComparison.InvariantCultureIgnoreCase)))
    {
      var errorText = new StringBuilder();
      errorText.AppendLine(string.Format("The offline content for the user {0} is already present/activated on this computer.", username));
      errorText.AppendLine("In order to request an updated data package please use the sync function.");
      StatusDialog.ShowStatusDialog(errorText.ToString(), "Offline content already activated", StatusBoxButtons.OK, StatusBoxIcons.MessageBox);
      Log.Error("Operation Canceled on User already exisits");

      return;
    }



    Log.Debug("Creating OfflineData request Package");



    // The request has LastSyncRequestAt equal to CreationTimeStamp and no ImportedAt, so its
    // status reads "Export Requeseted". The matching response later satisfies
    // ImportOfflineData_Offline's import route.
    var exportrequest = new OfflineData();

    exportrequest.SyncId = Guid.NewGuid(); // generate always a new id cause it is unknown here
    exportrequest.CreationTimeStamp = DateTime.UtcNow;
    exportrequest.LastSyncRequestAt = exportrequest.CreationTimeStamp;
    exportrequest.User.Username = username;
    exportrequest.User.Password = password; //for syncronisation purposes
    exportrequest.ComputerID = computerId; //we are on same computer

    Log.Debug("Saving user's Request");

    var saveFileDialog = OfflineDataFileHelper.CreateW32SaveFileDialog(exportrequest);
    // The dialog is parented to Owner when one exists. Only an explicit false result cancels.
    if ((Owner != null ? saveFileDialog.ShowDialog(Owner) : saveFileDialog.ShowDialog()) == false)
    {
      Log.Warn( "Export canceled at user request");
      return;
    }

    // This flow creates the store directory if it is missing, because it may be the first package
    // on the computer.
    if (!Directory.Exists(OfflinePathHelper.Instance.OfflineUsersPath.FullName))
    {
      Log.Debug("Creating User Data Store Directory");
      Directory.CreateDirectory(OfflinePathHelper.Instance.OfflineUsersPath.FullName);
    }
   

    // Keeping the request in the local store is what lets the response package find a matching
    // OfflineUsers entry, which ImportOfflineData requires.
    OfflineUserDataHelper.SaveUserData(exportrequest);


    Log.Debug("Saving exported file into selected path");

    OfflineDataFileHelper.SaveOfflineData(exportrequest, saveFileDialog.FileName);

    var requestCreatedText = new StringBuilder();
    requestCreatedText.AppendLine("The authentication request file has been successfully created. It has been stored at:");
    requestCreatedText.AppendLine(saveFileDialog.FileName);
    requestCreatedText.AppendLine("Please send this file via email to support@offline-support.example");
    requestCreatedText.AppendLine();
    requestCreatedText.AppendLine("You will shortly receive a synchronistation file from Jalvino which has to be imported via the \"Import\" button.");


    StatusDialog.ShowStatusDialog(requestCreatedText.ToString(), "Authentication request successfully created", StatusBoxButtons.OK, StatusBoxIcons.Info);


    LoadOfflineUsers();
    
  }


  #endregion

#endregion

#region ImportOfflineData_Offline



  public ICommand ImportOfflineData_OfflineCommand => new DelegateCommand(ImportOfflineData_Offline, (() => { return true; }));

  /// <summary>
  /// Loads a package file chosen by the user, checks its required fields, and routes it by state.
  /// The exact state patterns are listed at the two routing conditions below. Any other combination
  /// falls through to error messages that name the problem.
  /// </summary>
  private void ImportOfflineData_Offline()
  {
    OfflineData offlineData;
    
    var fileSelectDialog = OfflineDataFileHelper.CreateW32OpenFileDialog();
    if (fileSelectDialog.ShowDialog() != true)
    {
      Log.Debug("Cancel Import operation on user Request");
      return;
    }

    Log.Debug("Checking uder Data File if Exists");
    if (!File.Exists(fileSelectDialog.FileName))
    {
      HandleError(string.Format("User Data at {0} does not exists. Please select an existing file", fileSelectDialog.FileName));
      return;
    }

    Log.Debug("Loading Offline Data Package from File");
    // The name parsed from the file name is used only in log messages. The package's own
    // User.Username drives everything after loading.
    var username = OfflineUserDataHelper.ParseUserNameFromFileName(Path.GetFileName(fileSelectDialog.FileName));

    

    if (string.IsNullOrWhiteSpace(username))
      Log.Warn("File named not correctly username could not be resolved");


    #region Load user Data Object From File


    try
    {
      // A load exception is logged with the file-name user and shown, and the import ends.
      offlineData = OfflineDataFileHelper.LoadOfflineData<OfflineData>(fileSelectDialog.FileName, false);
    }
    catch (Exception e)
    {
      Log.Error(string.Format("Cloud not load User's: {0} offline data", username),null,e);   
      HandleError("Could not load User's Offline Data, cause: " + e.Message);
      return;
    }



    if (offlineData == null)
        {
      HandleError("Could not load User's Offline Data");
      return;
    }



    #endregion


    #region Integrity Check


    // SyncId, ComputerID and CreationTimeStamp must all be present before routing, because both
    // the import and sync paths depend on them.
    Log.Debug("Checking Offline Data for integrity");
    //required for integritycheck
    if (offlineData.SyncId == null)
    {
      HandleError("User Data file for User: " + offlineData.User.Username + " is corrupted\r\nThe Syncronisation Id is missing. but required for integrity purposes");
      return;
    }
    //required for identifing the computer for validating
    if (offlineData.ComputerID == null)
    {
      HandleError("User Data file for User: " + offlineData.User.Username + " is corrupted\r\nComputer ID is missing");
      return;
    }
    //required for integrity
    if (offlineData.CreationTimeStamp == null)
    {
      HandleError("User Data file for User: " + offlineData.User.Username + " is corrupted\r\nCreation Timestamp is missing");
      return;
    }


    #endregion


      // Sync route: the user is already listed, the package was imported, is not yet synced, and
      // has both a request time and a response time.
      if (OfflineUsers.Any(us => us.User.Username.Equals(offlineData.User.Username, StringComparison.InvariantCultureIgnoreCase)) && 
        offlineData.ImportedAt != null &&
        offlineData.LastSyncedAt == null &&
        offlineData.LastSyncRequestAt != null &&
        offlineData.SyncResponseTimeStamp != null)
    {
      Log.Debug(string.Format("User Offline Data for User: {0} found in the list, begin Syncronization", offlineData.User.Username));
        SyncronizeOfflineData(offlineData, fileSelectDialog.FileName);
      return;
    }

    // Import route: the package was never imported or synced, carries a request time and a
    // response time, and the user is already listed from the earlier activation request.
    if (offlineData.ImportedAt == null &&
        offlineData.LastSyncedAt == null &&
        offlineData.LastSyncRequestAt != null &&
        offlineData.SyncResponseTimeStamp != null &&
        OfflineUsers.Any(us => us.User.Username.Equals(offlineData.User.Username, StringComparison.InvariantCultureIgnoreCase))
        )
    {
      Log.Debug(string.Format("User Offline Data Export Response for User: {0} found in the list, begin Import", offlineData.User.Username));
      ImportOfflineData(offlineData, fileSelectDialog.FileName);
      return;
    }

    Log.Warn("Import / Syncronize failed, begin error checking");

    #region Find Error
    // Reached only when neither route matched. An imported package reports the first inconsistent
    // field. For example, ImportedAt set with LastSyncRequestAt null is reported as imported
    // twice.
    if (offlineData.ImportedAt != null)
    {
      if (offlineData.LastSyncRequestAt == null)
      {
        HandleError("User Data file for User: " + offlineData.User.Username + " is corrupted\r\nThe data file seems already have been imported. It's not allowed to import it twice");
        return;
      }

      if (offlineData.LastSyncRequestAt != null)
      {
        if (offlineData.SyncResponseTimeStamp == null) 
        {
          HandleError("User Data file for User: " + offlineData.User.Username + " is corrupted\r\nthe data file is an Export file for syncronization and can not be Imported Directly");
          return;
        }
      }


      if (offlineData.LastSyncedAt != null)
      {
        HandleError("User Data file for User: " + offlineData.User.Username + " is corrupted\r\nThe data file seems already have been syncronized. It's not allowed to syncronize it it twice");
        return;
      }

      // With LastSyncedAt already ruled out above, this catches an imported package that has a
      // response time but whose user is not listed.
      if ((offlineData.LastSyncedAt == null && offlineData.SyncResponseTimeStamp != null) ||
          (offlineData.LastSyncedAt != null && offlineData.SyncResponseTimeStamp == null))
      {

        HandleError("User Data file for User: " + offlineData.User.Username + " is corrupted\r\nThe data file's Syncronization state is invalid");
        return;
      }


    }
    else
    {
      // A never-imported package for an existing user is refused, because renewal goes through
      // synchronization.
      if (OfflineUsers.Any(us => us.User.Username.Equals(offlineData.User.Username, StringComparison.InvariantCultureIgnoreCase)))
      {
        HandleError("User Data file for User: " + offlineData.User.Username + " is invalid\r\nthere is already an offline data imported for this user\r\nif you want to renew it, please use Syncronization function of the Client");
        return;
      }

      if (offlineData.LastSyncRequestAt != null ||
          offlineData.SyncResponseTimeStamp != null ||
          offlineData.LastSyncedAt != null ||
          offlineData.User == null
         )
      {
        HandleError("User Data file for User: " + offlineData.User.Username + " is corrupted\r\nImportant parts of the Data Structure are missing");
        return;
      }
    }
#endregion


    // Catches what no check above rejected. For example, a never-imported package for an unlisted
    // user with all sync fields null and a User set ends here.
    HandleError("User Data file for User: " + offlineData.User.Username + " is invalid\r\ncolud not process because of unknown error\r\n");




  }




  #endregion


#region SyncronizeOfflineData_Offline



  public ICommand SyncronizeOfflineData_OfflineCommand => new DelegateCommand(SyncronizeOfflineData_Offline, (() => { return SelectedUser != null; }));

  /// <summary>
  /// Exports the selected package as a sync request. The package is marked in the store and written
  /// to a file chosen by the user.
  /// </summary>
  private void SyncronizeOfflineData_Offline()
  {
    var statText = new StringBuilder();
    statText.AppendLine("In order to syncronize your user data and training process");
    statText.AppendLine("please select a folder for saving a sync package");
    statText.AppendLine();
    statText.AppendLine("DO NOT Change the filename!");
    statText.AppendLine();
    statText.AppendLine("After export it is nesessary to send it to Jalvino");
    statText.AppendLine("where it will by syncronized and then sended back to you");
    statText.AppendLine("Then it has to be reimported into the client again");
    statText.AppendLine();
    statText.Append("Do you want to proceed?");
    
    var continueSync = StatusDialog.ShowStatusDialog(statText.ToString(), "Offline Data Syncronization", StatusBoxButtons.YesNo, StatusBoxIcons.Question);

    if (continueSync != true)
    {
      Log.Debug("Operation Canceled on user request");
      return;
    }

    Log.Info("Offline Syncronization of Offline User Data was requested");

    // The selection is checked after the confirmation, because the command's predicate can be
    // stale by the time the dialog closes.
    if (SelectedUser == null)
    {
      Log.Warn("Selected User is null, abort");
    return;
    }
    




    var saveFileDialog = OfflineDataFileHelper.CreateW32SaveFileDialog(SelectedUser);

    if ((Owner != null ? saveFileDialog.ShowDialog(Owner) : saveFileDialog.ShowDialog()) == false)
    {
      Log.Warn( "Export canceled at user request");
      return;
    }



    Log.Debug("Marking Offline User Data for Export with nesessary fields");

    // Stamps the request time, clears any previous response and records this computer's ID, so the
    // status becomes "Sync Requested". The marked package is saved to the store and written to the
    // chosen file.
    SelectedUser.LastSyncRequestAt = DateTime.UtcNow;
    SelectedUser.SyncResponseTimeStamp = null;
    SelectedUser.ComputerID = WmiHelper.CalculateComputerID();

    OfflineUserDataHelper.SaveUserData(SelectedUser);

    Log.Debug("Saving exported file into selected path");   
    OfflineDataFileHelper.SaveOfflineData(SelectedUser, saveFileDialog.FileName);

    LoadOfflineUsers();
  }




  #endregion

#endregion



#region LoadUserOfflineData



  



  /// <summary>
  /// Clears the list and refills it from the store files in enumeration order. An enumeration
  /// failure is logged and leaves the list empty. Files that disappeared in the meantime are
  /// skipped.
  /// </summary>
  public void LoadOfflineUsers()
  {
    Log.Trace("Clear user List");
    OfflineUsers.Clear();

    Log.Debug("Checking Users Directory");
    string[] userFiles;
    try
    {
      userFiles = OfflineUserDataHelper.CheckUserOfflineFiles();
    }
    catch (Exception e)
    {
      Log.Error("Error while enumerating OfflineUsers", null, e);
      userFiles = null;
    }

    if (userFiles == null)
    {
      Log.Error("No User Files were Loaded, Abort");
      return;
    }


    foreach (var userFile in userFiles)
    {
      if (!File.Exists(userFile))
      {
        Log.Warn(string.Format("User File: {0} does not exists any more", userFile));
        continue;
      }

        OfflineData offData;
        try
        {
          offData = OfflineDataFileHelper.LoadOfflineData<OfflineData>(userFile, false);
        }
        catch (Exception e)
        {
        // An unreadable file throws InvalidDataException out of this method. Entries added before
        // it stay in the list, and any caller must handle the exception.
        throw new InvalidDataException(string.Format("Could not load user Data from User: {0}, userdata is corrupted", OfflineUserDataHelper.ParseUserNameFromFileName(Path.GetFileName(userFile))), e);
      }
      try
        {
        // Each package is validated against the entries added so far and the USB-mode flag before
        // it is added.
        OfflineUserDataHelper.ValitateUserOfflineData(offData, OfflineUsers, IsOfflineUsbMode);
        }
        catch (Exception e)
        {
        // A validation failure is shown, offline mode is switched off and loading stops. Packages
        // after the failing one are not added.
        HandleError(e.Message);
        IsOfflineMode = false;
        break;
      }
      OfflineUsers.Add(offData);
    }

  }
#endregion



/// <summary>
/// Logs the message and shows it in a modal OK dialog. Callers return right after calling it, so
/// each failed operation shows exactly one error dialog.
/// </summary>
private void HandleError(string errorMessage)
{
  Log.Error(errorMessage);
  var statText = new StringBuilder();
  statText.AppendLine("Could not acomplish processing of user offline data, because of Error:");
  statText.AppendLine();
  statText.AppendLine(errorMessage);
  statText.AppendLine();
  statText.AppendLine("Please ensure user data is a valid file");
  StatusDialog.ShowStatusDialog(statText.ToString(), "Error while Offline Data Processing", StatusBoxButtons.OK, StatusBoxIcons.MessageBox);
}
}
}
