/*
 * Persists the User to local files. SaveUser puts a snapshot into a single pending slot under
 * SaveLock, and a background thread started by the constructor wakes every second, takes and
 * clears that slot, writes it to one of three rotating data files, from time to time copies a
 * verified file to Backup.dat, and writes credits and exp to Mini.dat. Because the slot holds only
 * one save, a newer SaveUser replaces an unclaimed one along with its callback. Some save errors
 * are kept in LastSaveError and sent to Bugsnag on the next SaveUser call. LoadUser reads the data
 * files twice, then the backup, then starts a fresh User, and passes each result through MiniLoad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Engine;
using Newtonsoft.Json;
using Serialization;
using UnityEngine;

public class LocalFilePersistence : IPersistence
{
    /// <summary>
    /// These three names form the rotation indexed by saveCycle; the modulus where saveCycle
    /// advances must match this count, and LoadUser passes the whole list to the serializer.
    /// </summary>
    public static List<string> DATA_FILES = new List<string> { "User4.dat", "User5.dat", "User6.dat" };
    public static string BACKUP_DATA_FILE = "Backup.dat";
    public static string MINI_DATA_FILE = "Mini.dat";
    public static string DataPath = string.Empty; //We initialize this in the constructor

    /// <summary>
    /// Counts successful primary writes since the last backup and drives the backup schedule in
    /// SaveThreadLogic.
    /// </summary>
    private int saveCount = 0;
    /// <summary>
    /// These three report counters cap each kind of save stat event (failed, succeeded, recovered)
    /// at three per instance.
    /// </summary>
    private int saveFailReports = 0;
    private int saveSuccessReports = 0;
    private int saveRecoveredReports = 0;
    /// <summary>
    /// Running count of failed backup attempts; it is sent with each Blob_Backup_Save_Failed event
    /// and is never reset.
    /// </summary>
    private  int failCommits = 0;
    
    /// <summary>
    /// Index 0 to 2 into DATA_FILES of the file most recently written; it is advanced before each
    /// write.
    /// </summary>
    private int saveCycle = 0;
    /// <summary>
    /// Set when a save throws and cleared by the next success, which may trigger the
    /// Blob_Save_Recovered event.
    /// </summary>
    private bool lastSaveWasFailure = false;

    public LocalFilePersistence()
    {
        // Random.Range with int arguments excludes the upper bound, so this draws 0 to 9 and about
        // one instance in ten sends stats.
        SendStats = (UnityEngine.Random.Range(0, 10) == 1);
        // The lock is created here so SaveUser can use it at once; the thread is created on the
        // main thread through the queue.
        SaveLock = new object();
        UnityRunner.QueueActionStatic(() =>
        {
            SaveThread = new System.Threading.Thread(SaveThreadLogic);
            SaveThread.Start();
        });
    }

    static LocalFilePersistence()
    {
        
        UnitySerializer.Verbose = true; 
        
        // We must grab this here instead of in our constructor. Apparently we access this from another thread? 
        DataPath = Application.persistentDataPath;

        // When the Unity path is empty, the files directory is read from the current Android
        // activity through getFilesDir, so this fallback needs an Android player.
        if(string.IsNullOrEmpty(DataPath))
        {
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject filesDir = activity.Call<AndroidJavaObject>("getFilesDir");
            DataPath = filesDir.Call<string>("getAbsolutePath");
        }

    }


    // Thread object that executes a saving event.
    private Thread SaveThread;

    // Lock object, used for anything that's touching the instance variables.
    private object SaveLock;

    // User object to save.
    private User UserToSave;

    // Method to be executed once the save thread completes.
    private System.Action SaveCompleteAction;

    // The most recent exception caught from the save thread.
    private Exception LastSaveError;

    // Whether or not to report performance and error statistics.
    private bool SendStats;

    #region Save User

    // Returns whether or not to send performance and error reporting statistics.
    private bool ShouldSendStats()
    {
        // Stats turn on either from the one-in-ten draw in the constructor or when the
        // DisableBlobStatsThrottle experiment is 1; the save thread calls this as well.
        return SendStats || (UserManager.Instance.GetExperiment("DisableBlobStatsThrottle") == 1);
    }

    #region Threading

    /// <summary>
    /// Runs forever on SaveThread. Because it polls once a second, several SaveUser calls in that
    /// second collapse into one write of the latest snapshot.
    /// </summary>
    public void SaveThreadLogic()
    {
        while (true)
        {
            System.Threading.Thread.Sleep(1000);
            User userToSave = null;
            System.Action onComplete = null;

            // Lock the thread, and get our data.
            lock (SaveLock)
            {
                // Taking and clearing the slot in one locked step lets SaveUser refill it while
                // this write runs, and keeps the same snapshot from being written twice.
                userToSave = UserToSave;
                UserToSave = null;
                onComplete = SaveCompleteAction;
                SaveCompleteAction = null;
            }

            // If we were given data, save it.
            if (userToSave != null)
            {
                bool serialized = false;

                // Actual saving
                try
                {
                    // Advanced before writing, so successive saves go to User5, User6, User4,
                    // User5 and so on; a write that throws still moves the rotation on.
                    saveCycle = (saveCycle + 1) % 3;
                    UnitySerializer.SerializeToFile(userToSave, GetSaveFile(userToSave));
                    saveCount++;
                    // From the 101st write, a backup is tried after each save until one works; if
                    // tries keep failing, the count resets to 0 at 151, after 51 tries, and the
                    // next tries wait for another hundred writes.
                    if(saveCount > 100)
                    {
                        if(BackupSave(userToSave))
                        {
                            saveCount = 0;
                        }
                        else
                        {
                            if(saveCount > 150)
                            {  //don't continuously loop through saveback
                                saveCount = 0;
                            }
                        }
                    }
                    // MiniSave runs after the main write, so if it throws, the save counts as
                    // failed even though the data file was written.
                    MiniSave(userToSave);
                    serialized = true;
                }
                catch (Exception e)
                {
                    // The flag is set on every failure, but the error is stored for SaveUser and
                    // reported only within the stats and three-report limits below.
                    lastSaveWasFailure = true;
                    // Log error stats.
                    if (ShouldSendStats() && saveFailReports < 3)
                    {
                        saveFailReports++;
                        lock (SaveLock)
                        {
                            LastSaveError = e;
                        }
                        // The JSON length of the snapshot is computed here on the save thread and
                        // captured by the queued action as a size measure.
                        int blobLength = JsonConvert.SerializeObject(userToSave).Length;
                        UnityRunner.QueueActionStatic(() =>
                        {
                            StatsManager.Instance.LogEvent("Blob_Save_Failed",
                                new Dictionary<string, object>() { { "userObjectSize", blobLength }, { "saveCycle", saveCycle } }
                                );
                        });
                    }
                }
                // Log success stats.
                if (serialized && ShouldSendStats() && saveSuccessReports < 3)
                {
                    saveSuccessReports++;
                    int blobLength = JsonConvert.SerializeObject(userToSave).Length;
                    UnityRunner.QueueActionStatic(() =>
                    {
                        StatsManager.Instance.LogEvent("Blob_Save_Succeeded",
                            new Dictionary<string, object>() { { "userObjectSize", blobLength }, { "saveCycle", saveCycle } }
                            );
                    });
                }
                // Any success clears the failure flag, whether or not the recovered event was
                // sent.
                if(serialized)
                {
                    if (lastSaveWasFailure && ShouldSendStats() && saveRecoveredReports < 3)
                    {
                        saveRecoveredReports++;
                        int blobLength = JsonConvert.SerializeObject(userToSave).Length;
                        UnityRunner.QueueActionStatic(() =>
                        {
                            StatsManager.Instance.LogEvent("Blob_Save_Recovered",
                                new Dictionary<string, object>() { { "userObjectSize", blobLength }, { "saveCycle", saveCycle } }
                                );
                        });
                    }
                    lastSaveWasFailure = false;
                }
                
                // Dispatch UI-based closing method on the main thread.
                if (onComplete != null)
                {
                    // The callback is queued after the attempt whether it succeeded or failed; a
                    // callback whose snapshot was replaced before the thread took it never runs.
                    UnityRunner.QueueActionStatic(() =>
                    {
                        onComplete();
                    });
                }
            }
        }
    }

    #endregion


    /// <summary>
    /// Returns at once, and the write happens later on SaveThread; a null user calls onComplete
    /// straight away on the calling thread.
    /// </summary>
    public void SaveUser(User user, System.Action onComplete)
    {
        // Ignore a null user.
        if (user == null)
        {
            if (onComplete != null) onComplete();
            return;
        }

        // PrepForSave runs on the live user, on the caller's thread, before the snapshot is taken.
        user.PrepForSave();

        // Prepare for saving on a new thread. Set values.
        lock (SaveLock)
        {
            // The thread serializes the object from ToSavableDeepCopy rather than the live user; a
            // snapshot still waiting here is replaced, and its callback with it.
            UserToSave = user.ToSavableDeepCopy();
            SaveCompleteAction = onComplete;

            // Throw last exception, if applicable.
            if (LastSaveError != null)
            {
                // Errors stored by the save thread surface here on the caller's thread, once each,
                // because the field is cleared after reporting.
                Debug.LogWarning("SaveUser exception: " + LastSaveError.ToString());
                Bugsnag.Notify(LastSaveError, "SaveUser");
                LastSaveError = null;
            }
        }
    }

    #endregion

    #region Load User

    /// <summary>
    /// Runs synchronously and calls onComplete before returning; each step below returns on success
    /// and falls through to the next one on any exception.
    /// </summary>
    public void LoadUser(System.Action<User> onComplete)
    {
        User user = null;

        try
        {
            // A null result from the first two tries is passed on as it is; only the backup step
            // checks for null.
            user = UnitySerializer.DeserializeFromFiles<User>(DATA_FILES);
            MiniLoad(user);
            onComplete(user);
            return;
        }
        catch (Exception e)
        {
            Debug.LogError("LoadUser internal exception: " + e.ToString());
            StatsManager.Instance.QuickEvent("Blob_Load_Failed",true);
        }

        try
        {
            // Second, identical read of the data files, logged under a separate event.
            user = UnitySerializer.DeserializeFromFiles<User>(DATA_FILES);
            MiniLoad(user);
            onComplete(user);
            return;
        }
        catch (Exception e)
        {
            Debug.LogError("LoadUser retry internal exception: " + e.ToString());
            StatsManager.Instance.QuickEvent("Blob_Load_Retry_Failed",true);
        }

        try
        {
            // A null backup falls through to a fresh User without logging an event.
            user = UnitySerializer.DeserializeFromFile<User>(BACKUP_DATA_FILE);
            if (user != null)
            {
                StatsManager.Instance.QuickEvent("Blob_Load_Backup_Success",true);
                MiniLoad(user);
                onComplete(user);
                return;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("LoadUser backup exception: " + e.ToString());
            StatsManager.Instance.QuickEvent("Blob_Load_Backup_Failed",true);
        }

        try
        {
            // A fresh User still goes through MiniLoad, which may lift its credits and exp from
            // Mini.dat under the same rules.
            user = new User();
            MiniLoad(user);
            onComplete(user);
            return;
        }
        catch (Exception e)
        {
            Debug.LogError("Miniload backup exception: " + e.ToString());
            
            StatsManager.Instance.QuickEvent("Blob_Load_Backup_Failed",true);
        }

        // Reached only when creating the fresh User or its onComplete call throws, because
        // MiniLoad catches its own errors.
        throw new System.Exception("User Load Failed");
    }

    #endregion

    #region Helper Methods
    /// <summary>
    /// Any non-null user maps to the file for the current saveCycle, which both SaveThreadLogic and
    /// BackupSave use; a null user maps to the first file.
    /// </summary>
    private string GetSaveFile(User user)
    {

        if(user != null)
        {
            return DATA_FILES[saveCycle];
        }
        return DATA_FILES[0];
    }
    
    private void MiniSave(User user)
    {
        if(user != null)
        {
            // For example, Credits 25000 and Exp 340 give "25000,340"; MiniLoad parses each part
            // with Convert.ToInt64, so a part that is not a whole number makes it ignore the file.
            string miniString = user.Credits + "," + user.Exp;
            File.WriteAllText(DataPath + "/" + MINI_DATA_FILE, miniString);
        }
    }

    /// <summary>
    /// Reads back the data file just written (saveCycle has not moved since the write) and copies
    /// it to Backup.dat only if it deserializes to a non-null User; it returns false on a null read
    /// or on any exception.
    /// </summary>
    private bool BackupSave(User user)
    {
        string failType = string.Empty;
        try
        { 
            string fileCycle = this.GetSaveFile(user);
            User deserializedData = UnitySerializer.DeserializeFromFile<User>(fileCycle);

            if (deserializedData != null)
            {
                UnitySerializer.CopySerializedFile(fileCycle, BACKUP_DATA_FILE);
                return true;
            }
            // A null read also forces a stats upload, queued to the main thread.
            failType = "NullData"; 
            UnityRunner.QueueActionStatic(() =>
            {
                StatsManager.Instance.ForceUpload();
            });
        }
        catch (Exception e)
        {
            failType = "Exception";
        }
        // Both failure kinds reach this point and are counted; the event carries the running count
        // and the failure type.
        failCommits++;
        if (ShouldSendStats())
        {
            UnityRunner.QueueActionStatic(() =>
            {
                Dictionary<string, object> eventData = new Dictionary<string, object>() {
                    {"count",failCommits.ToString() },
                    {"failType",failType}
                };
                StatsManager.Instance.LogEvent("Blob_Backup_Save_Failed",eventData);
            });
        }
        return false;
    }

    /// <summary>
    /// Compares the loaded user with Mini.dat, logs any difference, and raises credits and exp to
    /// the side file's values only when the gap is small; every failure is swallowed so that
    /// loading continues.
    /// </summary>
    private void MiniLoad(User user)
    {
        try
        {
            if (user != null && File.Exists(DataPath + "/" + MINI_DATA_FILE))
            {
                var miniString = File.ReadAllText(DataPath + "/" + MINI_DATA_FILE);
                var miniValues = miniString.Split(',');
                // Anything other than exactly two comma-separated parts leaves the user untouched.
                if (miniValues.Length == 2)
                {
                    

                    double credits = Convert.ToInt64(miniValues[0]);
                    double exp = Convert.ToInt64(miniValues[1]);
                    if (credits != user.Credits || exp != user.Exp)
                    {
                        // This has its own try so that a failed log does not skip the restore
                        // check below.
                        try
                        {
                            Dictionary<string, object> logEvent = new Dictionary<string, object>();
                            logEvent.Add("hasCredits", user.Credits);
                            logEvent.Add("expectedCredits", credits);
                            logEvent.Add("hasExp", user.Exp);
                            logEvent.Add("expectedExp", exp);
                            StatsManager.Instance.LogEvent("MiniDataMismatch", logEvent);
                        }
                        catch (Exception e)
                        {


                            Debug.LogException(e);

                        }
                    }

                    // Restores only when Mini.dat is ahead on exp by less than one level step and
                    // ahead on credits by less than 1,000,000. Example: levels with RequiredExp
                    // 1000 and 1500 give a step of 500; a loaded Exp of 1200 against a file exp of
                    // 1400 gives a gap of 200, and credits of 50,000 against 60,000 give a delta
                    // of 10,000, so both values are taken.
                    if (exp > user.Exp)
                    {
                        // Users at the highest level are never restored; a missing next level
                        // throws, and the outer catch absorbs it.
                        if (user.Level.LevelNum < GameConfig.Instance.HighestLevel().LevelNum)
                        {
                            Level nextLevel = GameConfig.Instance.Levels.Find(l => l.LevelNum == user.Level.LevelNum + 1);
                            var levelJump = nextLevel.RequiredExp - user.Level.RequiredExp;
                            var expGapJump = exp - user.Exp;
                            if (expGapJump < levelJump)
                            {

                                // A zero or negative credit delta blocks the restore even when the
                                // file's exp is higher.
                                var creditDelta = credits - user.Credits;
                                //this means the user must have multiple local instances
                                if (creditDelta < 1000000 && creditDelta > 0)
                                {
                                    user.Credits = credits;
                                    user.Exp = exp;
                                    //this is just for debugging, we don't expect to see it anymore
                                    StatsManager.Instance.LogEvent("LoadFromMiniData", new Dictionary<string, object>() { { "CreditDelta", creditDelta.ToString() } });

                                }
                            }
                        }
                    }

                }
            }
        }

        catch (Exception e)
        {
            //catch errors here, don't let us stop any thing ever
        }
    }


    #endregion


}
