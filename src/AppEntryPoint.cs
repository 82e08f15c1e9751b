/*
 * Starts the WPF application only when no other process holds a machine-wide named mutex. Main
 * builds the App, waits up to two seconds to own the mutex, runs the app while owning it, and
 * releases the mutex when the app exits so a later launch can proceed.
 */
namespace ActsExpertise {
    using System;
    using System.Windows;
    using System.Windows.Media.Animation;
    using System.Windows.Documents;
    using System.Windows.Controls;

    /// <summary>
    /// AppEntryPoint
    /// </summary>
    public class AppEntryPoint {
        [STAThread()]
        public static void Main() {
            App app = new App();
            app.InitializeComponent();

            // Doubled braces become literal braces, giving Global\{...}. The Global prefix shares
            // the mutex across sessions.
            string AppGuid = string.Format(@"Global\{{{0}}}", "76833B07B2B45D58");

            using (System.Threading.Mutex SingleInstanceMutex = new System.Threading.Mutex(false, AppGuid)) {
                // Windows Vista/Windows 7 imposes restrictions on sharing mutex handles between processes running with
                // different permission levels.  To retain compatibility, it is necessary to add an
                // access rule for everyone to a
                // [System.Security.AccessControl.MutexSecurity]
                System.Security.Principal.SecurityIdentifier EveryoneSid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
                System.Security.AccessControl.MutexAccessRule MutexAccessRule = new System.Security.AccessControl.MutexAccessRule(EveryoneSid, System.Security.AccessControl.MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
                System.Security.AccessControl.MutexSecurity MutexSecurity = new System.Security.AccessControl.MutexSecurity();
                MutexSecurity.AddAccessRule(MutexAccessRule);
                SingleInstanceMutex.SetAccessControl(MutexSecurity);
                
                bool IsOwned = false;
                try {
                    try {
                        // If ownership isn't gained within 2000 ms, another instance holds the
                        // mutex, so this process returns without running.
                        IsOwned = SingleInstanceMutex.WaitOne(2000, false);
                        if (IsOwned == false) {
                            return;
                        }
                    } catch (System.Threading.AbandonedMutexException) {
                        // The previous owner ended without releasing the mutex. The wait still
                        // grants ownership to this thread.
                        IsOwned = true;
                    }
                    app.Run();
                } finally {
                    // ReleaseMutex throws unless the calling thread owns the mutex.
                    if (IsOwned) {
                        SingleInstanceMutex.ReleaseMutex();
                    }
                }
            }
        }
    }
}
