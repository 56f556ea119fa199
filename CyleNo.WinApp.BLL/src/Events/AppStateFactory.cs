/*
 * Builds each kind of application state through static factory methods and turns any state into a
 * display text paired with a RunningStateEnum. GetMessage tests the runtime type of the state in a
 * fixed order and reads that subtype's data. Every known subtype except Offline maps to Active,
 * and anything it does not recognise maps to Inactive with the text Inactive.
 */
using System;

namespace CyleNo.WinApp.BLL.Events
{
    public static class AppStateFactory
    {
        public static AppState CreateActiveState(int total)
        {
            return new Active(total);
        }

        public static AppState CreateOfflineState()
        {
            return new Offline();
        }

        public static AppState CreateSyncingState(int remaining)
        {
            return new Syncing(remaining);
        }

        public static AppState CreateSyncingState(int remainingDownload, int remainingUpload)
        {
            return new Syncing(remainingDownload, remainingUpload);
        }

        /// <summary>
        /// Both storage helpers create a StorageFull state and differ only in the flag; GetMessage
        /// shows the not-full one as Up to date.
        /// </summary>
        public static AppState CreateStorageFullState()
        {
            return new StorageFull(true);
        }

        public static AppState CreateStorageNotFullState()
        {
            return new StorageFull(false);
        }

        public static AppState CreateNewsState(string title, string url)
        {
            // The arguments are passed in the reverse of this method's order, because the
            // CyleNoNews constructor takes the url first.
            return new CyleNoNews(url, title);
        }

        public static AppState CreateFailedTaskState(int failedNumber)
        {
            return new FailedTaskWarning(failedNumber);
        }

        /// <summary>
        /// Each field holds a one-character string built from a Unicode code point; GetMessage puts
        /// the first after the upload count and the second after the download count.
        /// </summary>
        private static string upload = char.ConvertFromUtf32(0x2191);
        private static string download = char.ConvertFromUtf32(0x2193);

        /// <summary>
        /// Returns the text and the running state as a pair, and is callable as an extension method
        /// on any AppState.
        /// </summary>
        public static Tuple<string, RunningStateEnum> GetMessage(this AppState appState)
        {
            string stateDescription;
            RunningStateEnum runningState;

            if (appState is Active)
            {
                int total = (appState as Active).Total;
                // Only a positive total is shown: a total of 7 gives Up to date (7 in total),
                // while 0 or a negative total gives plain Up to date.
                stateDescription = total > 0 ? string.Format("Up to date ({0} in total)", total) : "Up to date";
                runningState = RunningStateEnum.Active;
            }
            else if (appState is Offline)
            {
                stateDescription = "Offline";
                runningState = RunningStateEnum.Offline;
            }
            else if (appState is Syncing)
            {
                int remainingDownload = 0;
                int remainingUpload = 0;
                // If reading a count throws, any count not yet read stays zero; when both are zero
                // the state reads as Checking, not Syncing.
                try
                {
                    remainingDownload = (appState as Syncing).RemainingDownload;
                    remainingUpload = (appState as Syncing).RemainingUpload;
                }
                catch (Exception)
                {
                }

                if (remainingUpload == 0 && remainingDownload == 0)
                {
                    stateDescription = "Checking";
                }
                else
                {
                    // Upload is listed before download: 3 uploads and 5 downloads give Syncing (3
                    // …, 5 …), with each count followed by its marker string.
                    stateDescription = string.Format("Syncing ({0} " + upload + ", {1} " + download + ")",
                                                     remainingUpload, remainingDownload);
                }
                runningState = RunningStateEnum.Active;
            }
            else if (appState is StorageFull)
            {
                if (!(appState as StorageFull).Full)
                {
                    stateDescription = "Up to date";
                }
                else
                {
                    stateDescription = "Storage Full";
                }
                runningState = RunningStateEnum.Active;
            }
            else if (appState is CyleNoNews)
            {
                // A news state shows the same text as an up-to-date Active state; its title and
                // url are not read here.
                stateDescription = "Up to date";
                runningState = RunningStateEnum.Active;
            }
            else if (appState is FailedTaskWarning)
            {
                int failedNumber = (appState as FailedTaskWarning).failedNumber;
                // For example, a count of 2 gives Up to date (2 failed task); the wording is the
                // same for any count.
                stateDescription = "Up to date (" + failedNumber + " failed task)";
                runningState = RunningStateEnum.Active;
            }
            else
            {
                //unkonw
                stateDescription = "Inactive";
                runningState = RunningStateEnum.Inactive;
            }

            return new Tuple<string, RunningStateEnum>(stateDescription, runningState);
        }
    }
}
