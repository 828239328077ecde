/*
 * Drives startup through a small state machine: connect to the network, make sure a user exists,
 * then obtain a session, finishing the task once a session exists online or offline. SetState runs
 * the handler for each new state, and handlers advance either directly or through callbacks from
 * NetworkManager requests and dialogs. A failed connection falls back to a locally stored player,
 * or shows a dialog that restarts connecting when closed. A failed session request fails the task
 * only when the client API is deprecated; otherwise an offline session is started.
 */
using Quavinix.MatchThreeGame;
using UnityEngine;

namespace Quavinix
{
    public class StartSessionTask : Task
    {
        /// <summary>
        /// None is the starting state, so the first SetState(Connecting) counts as a change and
        /// fires its handler.
        /// </summary>
        private enum SessionStartState { None, Connecting, Connected, ConnectionFailed, UserCreated, SessionCreated };

        public StartSessionTask(string name) : base(name)
        {
        }

        // -------------------- PRIVATE METHODS --------------------

        private void SetState(SessionStartState state)
        {
            // Repeated calls with the current state are ignored. _state is stored before the
            // handler runs, so a handler that calls SetState synchronously sees the new state and
            // can chain several steps in one call.
            if (state != _state)
            {
                _state = state;
                Log.Show(Log.SESSION_TASK_CHANNEL, "SetState: " + state.ToString());

                switch (_state)
                {
                    case SessionStartState.Connecting:
                        OnConnecting();
                        break;
                    case SessionStartState.Connected:
                        OnConnected();
                        break;
                    case SessionStartState.ConnectionFailed:
                        OnConnectionFailed();
                        break;
                    case SessionStartState.UserCreated:
                        OnUserCreated();
                        break;
                    case SessionStartState.SessionCreated:
                        OnSessionCreated();
                        break;
                }
            }
        }

        protected override void CustomExecute()
        {
            // make sure that the network manger is around
            if (BaseManager<NetworkManager>.Instance != null)
            {
                SetState(SessionStartState.Connecting);
            }
            else
            {
                Fail("NetworkManager doesn't exist");
            }
        }

        private void OnConnecting()
        {
            // if we're already in an online mode with valid accessToken, move on
            if (NetworkManager.InternetConnected)
            {
                SetState(SessionStartState.Connected);
            }
            else
            {
                // The callback picks Connected or ConnectionFailed from the connection task's
                // finishing state.
                BaseManager<NetworkManager>.Instance.EstablishConnection(OnConnectionTaskComplete);
            }
        }

        private void OnConnected()
        {
            // check for valid player data. 
            // if we already have access to a user with valid access token, then move on (don't create new user)
            BasePlayerModel model = PlayerDataManager.PlayerModel;

            NetworkManager.InternetConnected.SetValue(true);
            // A user counts as valid only with a player ID plus either an access token or a
            // Facebook ID; otherwise ValidUser is left as it was.
            if (model != null && !string.IsNullOrEmpty(model.PlayerID))
            {
                if (!string.IsNullOrEmpty(model.GetQuavinixAccessToken()) || !string.IsNullOrEmpty(model.FacebookID))
                    NetworkManager.ValidUser.SetValue(true);
            }

            // Set only here, as the start of user creation; the funnel event in
            // OnSessionTaskComplete measures app load time up to this point. If Connected is never
            // reached the value keeps its initial -1.
            UserCreationStartedTimestamp = Time.time;
            if (NetworkManager.ValidUser)
            {
                SetState(SessionStartState.UserCreated);
            }
            else
            {
                // A new user is requested, with the callback moving to UserCreated on success or
                // failing the task.
                BaseManager<NetworkManager>.Instance.CreateUser(-1, OnUserTaskComplete);
            }
        }

        /// <summary>
        /// This reflects unsuccessfully establishing an internet connection
        /// In this case we still want to transition to the game flow as offline user with local data, but alert user
        /// </summary>
        private void OnConnectionFailed()
        {
            NetworkManager.InternetConnected.SetValue(false);

            // we're offline - if we already have a player model stored, then move on to the game
            HugoPlayerModel model = (BaseManager<PlayerDataManager>.Instance as HugoPlayerDataManager).GetPlayerModel();
            // Offline with a stored player ID, the flow continues as that user; a session request
            // is still made later unless SessionValid is already set.
            if (model != null && !string.IsNullOrEmpty(model.PlayerID))
            {
                NetworkManager.ValidUser.SetValue(true);
                SetState(SessionStartState.UserCreated);
            }
            else
            {
                OverlayUIDialog overlayDialog = UIDialogManager.ShowDialog("NoInternetDialog");
                overlayDialog.OnDialogClosed += () =>
                {
                    // Closing the dialog restarts the whole flow; this works because _state is
                    // ConnectionFailed at that point, so Connecting counts as a change.
                    SetState(SessionStartState.Connecting);
                };
            }
        }

        private void OnUserCreated()
        {
            NetworkManager.ValidUser.SetValue(true);

            if (NetworkManager.SessionValid)
            {
                SetState(SessionStartState.SessionCreated);
            }
            else
            {
                // The conflict handler is subscribed before the request so a conflict reported
                // during it is recorded before OnSessionTaskReturned checks the flag.
                SessionEndpointModel.PayloadHandler.OnDataConflictDetected += HandleOnDataConflictDetected;
                BaseManager<NetworkManager>.Instance.RequestSession(0, OnSessionTaskReturned);
            }
        }

        private void OnSessionCreated()
        {
            NetworkManager.SessionValid.SetValue(true);
            MarkAsFinished();
        }

        private void OnConnectionTaskComplete(ITask task)
        {
            // we got a connection! or we failed 3 times and gave up
            if (task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                SetState(SessionStartState.Connected);
            }
            else
            {
                Log.Show(Log.SESSION_TASK_CHANNEL, "Connection Timeout");
                SetState(SessionStartState.ConnectionFailed);
            }
        }

        private void OnRetrieveUserTaskComplete(ITask task)
        {
            // got player model from device, move on to create user task
            if (task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                SetState(SessionStartState.UserCreated);
            }
            else
            {
                Fail("Failed to retrieve user");
            }
        }

        private void OnUserTaskComplete(ITask task)
        {
            if (task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                // send 'device user/create' install event
                HugoAnalyticsHelper.LogInstallEvent();
                FunnelAnalyticsManager.FireFunnelEvent("00200_user_created");
                SetState(SessionStartState.UserCreated);
            }
            else
            {
                Fail("Failed to create user");
            }
        }

        private SessionStartState _state = SessionStartState.None;
        private float UserCreationStartedTimestamp = -1f;

        //
        private bool wasDataConflictDetectedOnSessionStart;
        private BasePlayerModel serverPlayerModel;
        private BasePlayerModel clientPlayerModel;
        private ITask sessionTaskReturned;
        private SaveGameConflictDialog saveGameConflictDialog;
        /// <summary>
        /// Only records the conflicting models; the dialog is shown later, once the session request
        /// returns.
        /// </summary>
        private void HandleOnDataConflictDetected(BasePlayerModel argClientModel, BasePlayerModel argServerModel)
        {
            wasDataConflictDetectedOnSessionStart = true;
            serverPlayerModel = argServerModel;
            clientPlayerModel = argClientModel;
        }

        private void OnSessionTaskReturned(ITask task)
        {
            sessionTaskReturned = task;
            // With a conflict, completion waits for the player to resolve it in the dialog; the
            // returned task is kept in sessionTaskReturned for that later call.
            if (wasDataConflictDetectedOnSessionStart)
            {
                var dialog = UIDialogManager.ShowDialog("SaveGameConflictDialog", clientPlayerModel, serverPlayerModel);
                saveGameConflictDialog = dialog as SaveGameConflictDialog;
                saveGameConflictDialog.OnSaveGameConflictResolved += HandleOnSaveGameConflictResolved;
            }
            else
                OnSessionTaskComplete(sessionTaskReturned);
        }

        private void HandleOnSaveGameConflictResolved()
        {
            // Unsubscribing before continuing keeps a repeated resolve event from running
            // completion again.
            saveGameConflictDialog.OnSaveGameConflictResolved -= HandleOnSaveGameConflictResolved;
            OnSessionTaskComplete(sessionTaskReturned);
        }

        private void OnSessionTaskComplete(ITask task)
        {
            // A null task is handled like a failed one.
            if (task != null && task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                SetState(SessionStartState.SessionCreated);
            }
            else
            {
                // A deprecated API fails the task and returns early, so neither funnel event below
                // fires.
                if (BaseManager<NetworkManager>.Instance.DeprecatedAPI)
                {
                    Log.Show(Log.SESSION_TASK_CHANNEL, "Online session creation failed.  Client out of date.");
                    Fail("Client out of date");
                    return;
                }
                else
                {
                    Log.Show(Log.SESSION_TASK_CHANNEL, "Online session creation failed.  Starting an offline session.");
                    // Any other failure still reaches SessionCreated through an offline session,
                    // so the task finishes successfully.
                    BaseManager<NetworkManager>.Instance.StartOfflineSession();
                    SetState(SessionStartState.SessionCreated);
                }
            }

            // App Load Timing Funnel (after session create)...
            float appLoadTimestamp = FunnelAnalyticsManager.GetTimestampForTimedFunnelEvent("00100_app_load");
            // Example: app load stamped at 2.0 and user creation started at 7.5 gives time_elapsed
            // 5.5. Both funnel events fire after MarkAsFinished, since SessionCreated ran first.
            float time_elapsed = UserCreationStartedTimestamp - appLoadTimestamp;

            FunnelAnalyticsManager.FireFunnelEvent("00100_app_load", "time_elapsed", time_elapsed.ToString());
            FunnelAnalyticsManager.FireFunnelEvent("00300_session_created");
        }
    }
}
