/*
 * Keeps a list of queued jobs and runs each one at once, when the network comes up or drops, or
 * when its id is passed to DoItem. A process-wide detector relays system network-availability
 * changes to the manager's handlers, and those handlers run every job whose trigger matches. Each
 * job item guards its own status and retry count with its own semaphore, while the manager guards
 * the list with m_TaskListLocker. A job leaves the list only when Do is called on it after it has
 * already succeeded, through the internal done callback.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BriveriaApi;
using BriveriaApi.Utils;

namespace UserCenter.Utils
{
    /// <summary>
    /// The return value is handed back by Do only when the job is already Done; on first success it
    /// is discarded.
    /// </summary>
    public delegate object DoneFunction(object obj);
    /// <summary>
    /// Returning true marks the job Done; returning false or throwing counts as a failure that may
    /// be retried.
    /// </summary>
    public delegate bool TaskFunction(object obj);
    //網路連線-Detector
    public class NetworkDetector
    {
        private const string ClassName = nameof(NetworkDetector);
        /// <summary>
        /// Starts true, so until the first availability change arrives, jobs with the
        /// NetworkConnected trigger run when added.
        /// </summary>
        private bool m_IsConnected = true;
        /// <summary>
        /// Created eagerly when the type is first used, so every caller of GetInstance shares one
        /// detector and its subscribers.
        /// </summary>
        private static NetworkDetector instance = new NetworkDetector();
        public delegate void Disconnected();
        public Disconnected DisconnectedEvent;
        public delegate void Connected();
        public Connected ConnectedEvent;
        public delegate void Changed(bool connected);
        public Changed ChangedEvent;
        public static NetworkDetector GetInstance()
        {
            if (instance == null)
            {
                instance = new NetworkDetector();
            }
            return instance;
        }

        private NetworkDetector()
        {
            // Every system availability change is routed to this instance for as long as the
            // subscription stays in place.
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        ~NetworkDetector()
        {
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, nameof(NetworkChange_NetworkAvailabilityChanged));
            MetroEventSource.Log.FunctionInner(ClassName, e.IsAvailable ? "Connected" : "Disconnected", nameof(NetworkChange_NetworkAvailabilityChanged));
            // The flag is set before the handlers are raised, so a handler calling IsConnected
            // already sees the new state; ConnectedEvent or DisconnectedEvent is raised before
            // ChangedEvent.
            if (e.IsAvailable)
            {
                m_IsConnected = true;
                ConnectedEvent?.Invoke();
                ChangedEvent?.Invoke(true);
            }
            else
            {
                m_IsConnected = false;
                DisconnectedEvent?.Invoke();
                ChangedEvent?.Invoke(false);
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, nameof(NetworkChange_NetworkAvailabilityChanged));
        }

        public bool IsConnected()
        {
            return m_IsConnected;
        }
    }
    /// <summary>
    /// Process-wide manager; its constructor subscribes to the shared detector, so the first
    /// GetInstance call starts network-driven runs.
    /// </summary>
    public class AsyncTaskManager
    {
        /// <summary>
        /// 根據網路連線狀態 執行任務
        /// enum:Always,NetworkConnected,NetworkDisconnected,Manual
        /// </summary>
        public enum AsyncTaskTrigger
        {
            NetworkConnected,
            NetworkDisconnected,
            Manual,
            Always,
        }
        private const string ClassName = nameof(AsyncTaskManager);
        /// <summary>
        /// A count of one makes it a mutex over m_TaskList; every list read or change takes it
        /// first.
        /// </summary>
        public SemaphoreSlim m_TaskListLocker = new SemaphoreSlim(1);
        private List<AsyncTaskItem> m_TaskList = new List<AsyncTaskItem>();
        /// <summary>
        /// One queued job, moving Initial to Doing to Done, with m_Semaphore guarding the status
        /// and retry count.
        /// </summary>
        private class AsyncTaskItem
        {
            public enum TaskStatus
            {
                Initial,
                Doing,
                Done
            };

            /// <summary>
            /// Static and bumped with Interlocked.Increment, so ids are unique across all items and
            /// the first is 1.
            /// </summary>
            static int counter = 0;
            private const string ClassName = nameof(AsyncTaskItem);
            private TaskStatus m_TaskStatus = TaskStatus.Initial;
            /// <summary>
            /// Counts Do calls that arrived while the job was Doing; each one buys a single extra
            /// attempt after a failure.
            /// </summary>
            private int m_RetryCounter = 0;
            private TaskFunction m_TaskFunction;
            private object m_TaskParameter;
            private DoneFunction m_DoneFunction;
            private object m_DoneParameter;
            private object m_UserObject = null;
            public AsyncTaskTrigger m_Trigger { get; }
            public object m_TriggerParameter { get; }

            public AsyncTaskItem(TaskFunction taskFunction, object taskParameter,
                                   DoneFunction doneFunction, object doneParameter, object userObject,
                                   AsyncTaskTrigger trigger, object triggerParameter, DoneFunction internalDoneFunction,
                                   string name)
            {
                m_TaskFunction = taskFunction;
                m_TaskParameter = taskParameter;
                m_DoneFunction = doneFunction;
                m_DoneParameter = doneParameter;
                m_UserObject = userObject;
                m_Trigger = trigger;

                m_TriggerParameter = triggerParameter;
                m_InternalDoneFunction = internalDoneFunction;
                TaskId = System.Threading.Interlocked.Increment(ref counter);
                TaskName = name;
            }

            public DoneFunction m_InternalDoneFunction { get; }
            public int TaskId { get; }
            public string TaskName { get; }

            /// <summary>
            /// 馬上執行
            /// 如果還沒做完 就做 失敗就Retry
            /// 如果做完 就執行doneFunction
            /// </summary>
            private SemaphoreSlim m_Semaphore = new SemaphoreSlim(1);
            /// <summary>
            /// Runs the job synchronously on the caller's thread. On success it marks the item
            /// Done, clears pending retries and runs the done callback once. On failure it spends
            /// one pending retry by calling itself again; with none left the job goes back to
            /// Initial. Example: two Do calls while running set the counter to 2, so a failing job
            /// is tried up to three times in all.
            /// </summary>
            private void _DoFunction()
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Begin new task: " + TaskName);
                try
                {
                    if (m_TaskFunction.Invoke(m_TaskParameter))
                    {
                        m_Semaphore.Wait();
                        m_TaskStatus = TaskStatus.Done;
                        m_RetryCounter = 0;
                        m_Semaphore.Release();
                        // The semaphore is released first, so the done callback runs without
                        // holding the item's lock.
                        m_DoneFunction.Invoke(m_DoneParameter);
                    }
                    else
                    {
                        m_Semaphore.Wait();
                        // With no pending retries the status goes back to Initial, so a later Do
                        // runs the job again.
                        if (m_RetryCounter > 0)
                        {
                            m_RetryCounter--;
                            m_Semaphore.Release();
                            _DoFunction();
                        }
                        else
                        {
                            m_TaskStatus = TaskStatus.Initial;
                            m_Semaphore.Release();
                        }
                    }
                }
                catch (System.Exception e)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "TM _DoFun: " + e.Message);
                    m_Semaphore.Wait();
                    if (m_RetryCounter > 0)
                    {
                        m_RetryCounter--;
                        m_Semaphore.Release();
                        _DoFunction();
                    }
                    else
                    {
                        if (m_TaskStatus == TaskStatus.Doing)
                        {
                            m_TaskStatus = TaskStatus.Initial;
                        }
                        m_Semaphore.Release();
                    }
                }
            }

            /// <summary>
            /// Moves the job on by its status: Initial starts the first attempt and awaits it
            /// inline, Done runs the done callback again and removes the job, and Doing only
            /// records a retry request.
            /// </summary>
            public async Task<object> Do()
            {
                object returnObject = null;
                await m_Semaphore.WaitAsync();
                if (m_TaskStatus == TaskStatus.Initial)
                {
                    m_TaskStatus = TaskStatus.Doing;
                    m_Semaphore.Release();
                    // The lock is dropped before running, so a concurrent Do sees Doing and adds a
                    // retry instead of waiting.
                    _DoFunction();
                }
                else if (m_TaskStatus == TaskStatus.Done)
                {
                    // Here the done callback runs a second time and its result becomes DoItem's
                    // return value; the internal callback receives TaskId and removes the item
                    // from the list.
                    try
                    {
                        returnObject = m_DoneFunction?.Invoke(m_DoneParameter);
                    }
                    catch (System.Exception e)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "TM Do: " + e.Message);
                    }
                    m_InternalDoneFunction.Invoke(TaskId);
                    m_Semaphore.Release();
                }
                else if (m_TaskStatus == TaskStatus.Doing)
                {
                    m_RetryCounter++;
                    m_Semaphore.Release();
                }
                return returnObject;
            }
        }
        private NetworkDetector m_NetworkDetector = NetworkDetector.GetInstance();
        private static AsyncTaskManager _instance;
        public static AsyncTaskManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new AsyncTaskManager();
            }
            return _instance;
        }

        private AsyncTaskManager()
        {
            m_NetworkDetector.ConnectedEvent += NetworkConnected;
            m_NetworkDetector.DisconnectedEvent += NetworkDisconnected;
        }
        /// <summary>
        /// Builds the item, adds it to the list, and, when the trigger fits the current network
        /// state, starts a run on the thread pool without waiting for it. The id is returned at
        /// once, so it can be passed to DoItem later.
        /// </summary>
        public async Task<int> AddTask(TaskFunction taskFunction, object taskParameter,
            DoneFunction doneFunction, object doneParameter, object userParameter, AsyncTaskTrigger trigger, object triggerParameter,
            string name = "")
        {
            int taskId = -1;
            var taskItem = new AsyncTaskItem(taskFunction, taskParameter, doneFunction, doneParameter, userParameter,
                trigger, triggerParameter, _InternalDoneFunction, name);

            taskId = taskItem.TaskId;
            await m_TaskListLocker.WaitAsync();
            m_TaskList.Add(taskItem);
            m_TaskListLocker.Release();

            // Manual jobs, and network jobs whose state does not match now, wait for a network
            // event or a DoItem call.
            if((trigger == AsyncTaskTrigger.NetworkConnected && m_NetworkDetector.IsConnected())
                || (trigger == AsyncTaskTrigger.NetworkDisconnected && !m_NetworkDetector.IsConnected())
                || trigger == AsyncTaskTrigger.Always)
            {
                // The Task constructor takes an Action, so this async lambda runs as async void,
                // and nothing observes the run's completion or its exceptions.
                System.Threading.Tasks.Task doTask = new System.Threading.Tasks.Task(async () => {
                    await DoItem(taskId);
                });
                doTask.Start();
            }

            return taskId;
        }
        /// <summary>
        /// Adds an existing item without checking its trigger, so it never starts here.
        /// </summary>
        private async Task<int> AddTask(AsyncTaskItem item)
        {
            int taskId = item.TaskId;
            await m_TaskListLocker.WaitAsync();
            m_TaskList.Add(item);
            m_TaskListLocker.Release();

            return taskId;
        }

        /// <summary>
        /// Returns null when no item has the id, which is then ignored.
        /// </summary>
        private async Task<AsyncTaskItem> RemoveTask(int id)
        {
            await m_TaskListLocker.WaitAsync();
            int index = m_TaskList.FindIndex(item => id == item.TaskId);
            AsyncTaskItem item = null;
            if (index != -1)
            {
                item = m_TaskList[index];
                m_TaskList.RemoveAt(index);
            }
            m_TaskListLocker.Release();

            return item;
        }
        private async Task<AsyncTaskItem> RemoveFirst()
        {
            await m_TaskListLocker.WaitAsync();
            AsyncTaskItem item = null;
            if (m_TaskList.Count > 0)
            {
                item = m_TaskList[0];
                m_TaskList.RemoveAt(0);
            }
            m_TaskListLocker.Release();

            return item;
        }

        private async Task<AsyncTaskItem> RemoveLast()
        {
            await m_TaskListLocker.WaitAsync();
            AsyncTaskItem item = null;
            if (m_TaskList.Count > 0)
            {
                item = m_TaskList[m_TaskList.Count - 1];
                m_TaskList.RemoveAt(m_TaskList.Count - 1);
            }
            m_TaskListLocker.Release();

            return item;
        }

        /// <summary>
        /// Holds the list lock for the whole run, so runs started through DoItem or a network event
        /// happen one at a time; an unknown id returns null.
        /// </summary>
        public async Task<object> DoItem(int id)
        {
            object returnObject = null;
            await m_TaskListLocker.WaitAsync();
            int index = m_TaskList.FindIndex(item => id == item.TaskId);
            if (index != -1)
            {
                returnObject = await m_TaskList[index].Do();
            }
            m_TaskListLocker.Release();
            return returnObject;
        }

        /// <summary>
        /// Used by the network handlers, which already hold the list lock, so it does not take it
        /// again.
        /// </summary>
        private async Task<object> DoItem(AsyncTaskItem item)
        {
            object returnObject = null;
            if (item != null)
            {
                returnObject = await item.Do();
            }
            return returnObject;
        }

        /// <summary>
        /// Runs, one after another, every job whose trigger is NetworkDisconnected.
        /// </summary>
        private void NetworkDisconnected()
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "Net Disconnected");
            System.Threading.Tasks.Task doTask = new System.Threading.Tasks.Task(async () => {
                await m_TaskListLocker.WaitAsync();
                foreach (AsyncTaskItem item in m_TaskList)
                {
                    if (item.m_Trigger == AsyncTaskTrigger.NetworkDisconnected)
                    {
                        await DoItem(item);
                    }
                }
                m_TaskListLocker.Release();
            });
            doTask.Start();
            // The lambda is async void, so Wait returns once the lambda first yields rather than
            // after the loop ends.
            doTask.Wait();
        }

        private void NetworkConnected()
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "Net Connected");
            System.Threading.Tasks.Task doTask = new System.Threading.Tasks.Task(async () => {
                await m_TaskListLocker.WaitAsync();
                foreach (AsyncTaskItem item in m_TaskList)
                {
                    if(item.m_Trigger == AsyncTaskTrigger.NetworkConnected)
                    {
                        await DoItem(item);
                    }
                }
                m_TaskListLocker.Release();
            });
            doTask.Start();
            doTask.Wait();
        }

        /// <summary>
        /// Passed to every item as its internal done callback; the item calls it with TaskId, which
        /// is unboxed here.
        /// </summary>
        private object _InternalDoneFunction(object obj)
        {
            int id = (int)obj;
            System.Threading.Tasks.Task doTask = new System.Threading.Tasks.Task(async () => {
                await RemoveTask(id);
            });
            doTask.Start();
            // Wait returns as soon as the async void lambda first yields, so the item may still be
            // in the list when this returns null.
            doTask.Wait();
            return null;
        }

        private void CancelTask(int id)
        {

        }
    }
}
