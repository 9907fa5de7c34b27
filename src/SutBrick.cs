using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using Microsoft.Win32;
using JaldeMex.SutContracts;

namespace JaldeMex.SutBrick
{
    /// <summary>
    /// Holds the upload-allowed flag read from the registry. The SutConnect worker refreshes it
    /// about every 20 s, and subscribers are told only when the value flips.
    /// </summary>
    public static class ImprovementProgramWatcher
    {
        static ImprovementProgramWatcher()
        {
            // The first read does not raise the event, so the starting value is never reported as
            // a change.
            RegistryUpdate(false);
        }

        private static bool _IsSutUploadAllowed = false;
        public static bool IsSutUploadAllowed
        {
            get { return _IsSutUploadAllowed; }
            private set { _IsSutUploadAllowed = value; }
        }

        private static EventHandler<SutUploadAllowedChangedEventArgs> _SutUploadAllowedChanged;
        public static event EventHandler<SutUploadAllowedChangedEventArgs> SutUploadAllowedChanged
        {
            add
            {
                EventHandler<SutUploadAllowedChangedEventArgs> expected;
                // Lock-free add. Combine builds a new delegate list, and CompareExchange stores it
                // only if no other thread changed the field in between; otherwise the loop retries
                // with the newer list.
                EventHandler<SutUploadAllowedChangedEventArgs> current = _SutUploadAllowedChanged;
                do
                {
                    expected = current;
                    EventHandler<SutUploadAllowedChangedEventArgs> updated = (EventHandler<SutUploadAllowedChangedEventArgs>)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _SutUploadAllowedChanged, updated, expected);
                } while (current != expected);
            }
            remove
            {
                EventHandler<SutUploadAllowedChangedEventArgs> expected;
                // Same lock-free loop as add, using Remove. Removing a handler that was never
                // added leaves the list unchanged.
                EventHandler<SutUploadAllowedChangedEventArgs> current = _SutUploadAllowedChanged;
                do
                {
                    expected = current;
                    EventHandler<SutUploadAllowedChangedEventArgs> updated = (EventHandler<SutUploadAllowedChangedEventArgs>)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _SutUploadAllowedChanged, updated, expected);
                } while (current != expected);
            }
        }

        private static readonly object RegistryUpdateLock = new object();

        // HKEY_LOCAL_MACHINE\SOFTWARE\JaldeMex\Operation Advisor\EnableImprovementProgram
        // "false"이면 자료 업로드하지 않음.

        // Improvement Program 여부 감시 및 현재 값 반환.

        // InformClients == true라면, 클라이언트(통신 라이브러리를 사용하는 프로그램)에게 변화를 알려줌.
        internal static void RegistryUpdate(bool informClients = true)
        {
            // Every SutConnect worker calls this, so one caller at a time reads, compares and
            // reports, and each flip is reported once.
            lock (RegistryUpdateLock)
            {
                bool prevUploadAllowed = IsSutUploadAllowed;
                IsSutUploadAllowed = GetRegistryValue();

                // The event is raised only on an actual change. Handler exceptions are logged here and
                // do not reach the worker loop that calls this.
                if (informClients == true && IsSutUploadAllowed != prevUploadAllowed)
                {
                    // Copied to a local so a concurrent unsubscribe cannot null the field between the
                    // check and the call.
                    EventHandler<SutUploadAllowedChangedEventArgs> handler = _SutUploadAllowedChanged;
                    try
                    {
                        if (handler != null)
                        {
                            // Sender is null because the watcher is static.
                            handler(null, new SutUploadAllowedChangedEventArgs(IsSutUploadAllowed));
                        }
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, "서버에 IP 값이 바뀌었음을 알려주는 부분에서 예외");
                    }
                }
            }
        }

        /// <summary>
        /// 단위 테스트 전용: 레지스트리 값을 다시 읽음.
        /// informClientsOnChange가 false이면 값이 바뀌어도 이벤트를 디스패치하지 않음.
        /// (용도: 단위 테스트에서 테스트가 끝나면 RegistryKey를 원래대로 되돌릴 때 부수효과로 이벤트가 디스패치 될 때 
        /// 예측하지 못한 동작이 일어나는 것을 방지하기 위해 만듬)
        /// </summary>
        public static void RefreshSutUploadAllowedForUnitTestsOnly(bool informClientsOnChange = true)
        {
            RegistryUpdate(informClientsOnChange);
        }

        private static bool GetRegistryValue()
        {
            // Starts false, so a missing, unreadable or unparsable value means no upload.
            bool result = false;

            string SutUploadAllowed = "False";
            string keyPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\JaldeMex\\Operation Advisor";
            string valueName = "EnableImprovementProgram";
            try
            {
                // Any exception here, including the cast failing on a non-string value, is caught
                // below and treated as "False".
                SutUploadAllowed = (string)Registry.GetValue(keyPath, valueName, "False");
                if (SutUploadAllowed == null)
                {
                    // 레지스트리 키는 있지만 값이 없을 경우
                    SutUploadAllowed = "False";
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "루리웹(RURI WEBL)킹갓제너럴작성자갓심갓풀갓(갓작성자)심갓심풀이");
                SutUploadAllowed = "False";
            }

            bool parsedValue;
            // TryParse accepts "True" or "False" in any case, with surrounding whitespace.
            // Anything else leaves the result false.
            if (Boolean.TryParse(SutUploadAllowed, out parsedValue) == true)
            {
                result = parsedValue;
            }

            return result;
        }
    }

    //
    // 서비스로 보낼 수 있는 큐에 타입
    // 서비스에 연결이 다시 되면, 이 큐들은 차례대로 서비스로 보내진다.
    public class QueueItems
    {
        //
        // 원래 *QueueItem 클래스는 이 추상 메서드의 구현만 가지면 되서 
        // 추상 클래스/추상 메서드로 만드려고 했는데, 이걸 상속한 하위
        // 클래스에서 QueueItems를 new 할 방법이 없어서 가상메서드로 바꾸게 됨.
        public virtual bool SetQueueItemOnService()
        {
            // Subclasses override this and return true only when the service call completed
            // without throwing. The worker retries on false.
            return false;
        }

        /// <summary>
        /// Passed unchanged to every service call made for this item.
        /// </summary>
        public GroupSelector GroupSelector;
    }

    // Application Definition Value value의 타입 (double)
    // 항상 이 타입을 사용.
    public class ApplicationValueQueueItem : QueueItems
    {
        public string ApplicationId;
        public string ValueName;
        public double Value;

        public override bool SetQueueItemOnService()
        {
            bool result = false;

            try
            {
                // Exceptions become a false return. Retry and proxy reset are done by
                // SendItemToService.
                SutConnect.Proxy.SetApplicationValue(GroupSelector, ApplicationId, ValueName, Value);
                result = true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "정용이와 황의 조합 앱값관련 6");
            }

            return result;
        }
    }

    // AppDef Value의 Characteristic (string type)
    public class ApplicationCharacteristicQueueItem : QueueItems
    {
        public string ApplicationId;
        public string CharacteristicName;
        public string Value;

        public override bool SetQueueItemOnService()
        {
            bool result = false;

            try
            {
                SutConnect.Proxy.SetApplicationCharacteristic(GroupSelector, ApplicationId, CharacteristicName, Value);
                result = true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "AppDef 값 5");
            }

            return result;
        }
    }

    // ProductCounter
    public class productCounterQueueItem : QueueItems
    {
        public string ValueName;
        public double Increment;

        public override bool SetQueueItemOnService()
        {
            bool result = false;
            try
            {
                SutConnect.Proxy.IncreaseProductCounter(GroupSelector, ValueName, Increment);
                result = true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "프로덕트 카운터 8");
            }

            return result;
        }
    }

    public class productMinMaxAvgValueQueueItem : QueueItems
    {
        public string ValueName;
        public double Value;

        public override bool SetQueueItemOnService()
        {
            bool result = false;

            try
            {
                SutConnect.Proxy.UpdateProductMinMaxAvgValue(GroupSelector, ValueName, Value);
                result = true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "프로덕트 카운터 7");
            }

            return result;
        }
    }

    // Product value의 타입 (string)
    public class StringProductValueQueueItem : QueueItems
    {
        public string ValueName;
        public string Value;

        public override bool SetQueueItemOnService()
        {
            bool result = false;

            try
            {
                SutConnect.Proxy.SetStringProductValue(GroupSelector, ValueName, Value);
                result = true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "프로덕트 값관련 4");
            }

            return result;
        }
    }

    // Product value의 타입 (numeric)
    public class NumericProductValueQueueItem : QueueItems
    {
        public string ValueName;
        public double Value;

        public override bool SetQueueItemOnService()
        {
            bool result = false;
            try
            {
                SutConnect.Proxy.SetNumericProductValue(GroupSelector, ValueName, Value);
                result = true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "프로덕트 값관련 51");
            }

            return result;
        }
    }

    //
    // 이 클래스를 이용해서 SUT 서비스로 자료를 보내고 싶은 클라이언트는 통신 실패시
    // 최대한 재시도 하다가, 시간 지나면 통신 포기함. (통신 실패시 예외)
    public class SutConnect : IDisposable
    {
        bool disposed = false;
        /// <summary>
        /// Cleared by Dispose. The worker notices it at its next loop pass or after its current
        /// retry wait, which may be up to 60 s.
        /// </summary>
        bool BackgroundWorkerWorking = false;
        /// <summary>
        /// Upper bound on queued items, enforced in AddToQueue.
        /// </summary>
        const int QUEUE_SIZE_LIMIT_COUNT = 10000;

        /// <summary>
        /// 500 is only the initial capacity. The queue grows up to QUEUE_SIZE_LIMIT_COUNT.
        /// </summary>
        private Queue<QueueItems> DataQueue = new Queue<QueueItems>(500);
        private object QueueLock = new object();

        public bool QueueIsEmpty()
        {
            bool result;

            lock (QueueLock)
            {
                result = (DataQueue.Count == 0);
            }

            return result;
        }

        // static https://msdn.microsoft.com/ko-kr/library/79b3xss3.aspx
        private static ISutService _proxy = null;

        // Background worker
        private readonly BackgroundWorker WorkerThread;

        /// <summary>
        /// Each instance starts its own background worker at once. Items are sent in queue order
        /// per instance.
        /// </summary>
        public SutConnect()
        {
            BackgroundWorkerWorking = true;
            WorkerThread = new BackgroundWorker();
            WorkerThread.DoWork += WorkerThread_DoWork;
            WorkerThread.RunWorkerAsync();
        }

        //
        // 이 프로퍼티 스타일에 대한 설명: http://stackoverflow.com/a/1303400/3386443
        public static ISutService Proxy
        {
            get
            {
                string bindingAddress_named_pipe = "net.pipe://localhost/SutService";
                // Built lazily. If creation throws, the proxy stays null, the getters return their
                // defaults and the next access tries again.
                if (_proxy == null)
                {
                    try
                    {
                        // The named-pipe binding uses transport security, so the service side must
                        // use a matching binding.
                        NetNamedPipeBinding netNamedPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
                        EndpointAddress endpointAddress = new EndpointAddress(bindingAddress_named_pipe);
                        _proxy = ChannelFactory<ISutService>.CreateChannel(netNamedPipeBinding, endpointAddress);
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, "서비스 프록시 초기화(생성)에서 오류 SUT_Service_Setup()");
                    }
                }

                return _proxy;
            }
        }

        public void ResetServiceProxy()
        {
            // The dropped channel is aborted, so a failed one does not keep its pipe open.
            IClientChannel channel = System.Threading.Interlocked.Exchange(ref _proxy, null) as IClientChannel;
            if (channel != null)
            {
                channel.Abort();
            }
        }

        //
        // 수신 함수
        public bool GetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName, out double value)
        {
            bool result = false;
            // These defaults are what the caller gets when the proxy is null or the call throws.
            value = 0.0f;

            if (Proxy != null)
            {
                try
                {
                    result = Proxy.GetApplicationValue(groupSelector, applicationId, valueName, out value);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "어플 값 관련 11");
                    ResetServiceProxy();    // 통신 예외 발생시 프록시 강제 닫기
                }
            }
            return result;
        }

        public bool GetApplicationCharacteristic(GroupSelector groupSelector, string applicationId, string charactersisticName, out string value)
        {
            bool result = false;
            // Null is returned when the call fails, while the string GetProductValue overload
            // returns an empty string.
            value = null;

            if (Proxy != null)
            {
                try
                {
                    result = Proxy.GetApplicationCharacteristic(groupSelector, applicationId, charactersisticName, out value);

                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "String값 가져오기 10");
                    ResetServiceProxy();    // 통신 예외 발생시 프록시 강제 닫기
                }
            }
            return result;
        }

        public bool GetProductCounter(GroupSelector groupSelector, string valueName, out double value)
        {
            bool result = false;
            value = 0f;

            if (Proxy != null)
            {
                try
                {
                    result = Proxy.GetProductCounter(groupSelector, valueName, out value);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "가져오기 프로덕트 카운터9");
                    ResetServiceProxy();    // 통신 예외 발생시 프록시 강제 닫기
                }
            }
            return result;
        }

        public bool GetProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, out MinMaxAvgNou MinMaxAvg)
        {
            bool result = false;
            MinMaxAvg = null;

            if (Proxy != null)
            {
                try
                {
                    result = Proxy.GetProductMinMaxAvgValue(groupSelector, valueName, out MinMaxAvg);

                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "가져오기 프로덕트 min/max/avg 12");
                    ResetServiceProxy();    // 통신 예외 발생시 프록시 강제 닫기
                }
            }
            return result;
        }

        public bool GetProductValue(GroupSelector groupSelector, string valueName, out double value)
        {
            bool result = false;
            value = 0.0f;

            if (Proxy != null)
            {
                try
                {
                    result = Proxy.GetNumericProductValue(groupSelector, valueName, out value);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "가져오기 프로덕트 값 9");
                    ResetServiceProxy();    // 통신 예외 발생시 프록시 강제 닫기
                }
            }
            return result;
        }

        public bool GetProductValue(GroupSelector groupSelector, string valueName, out string value)
        {
            bool result = false;
            value = string.Empty;

            if (Proxy != null)
            {
                try
                {
                    result = Proxy.GetStringProductValue(groupSelector, valueName, out value);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "가져오기 프로덕트 값 10");
                    ResetServiceProxy();    // 통신 예외 발생시 프록시 강제 닫기
                }
            }
            return result;
        }

        //
        // 서비스가 잘 실행중인지 확인함
        public bool PingService(out string errorMessage)
        {
            bool pingSuccess = false;
            // This message remains only when no proxy could be built. It is cleared after any
            // completed call, even when Ping returns false.
            errorMessage = "Proxy object is null";

            if (Proxy != null)
            {
                try
                {
                    // The caller's process id is sent with the ping.
                    int procId = System.Diagnostics.Process.GetCurrentProcess().Id;
                    pingSuccess = Proxy.Ping(procId);
                    errorMessage = string.Empty;
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Ping에서 통신 오류 9");
                    errorMessage = ex.Message;
                    ResetServiceProxy();  // 통신 예외 발생시 프록시 강제 닫기
                }
            }

            return pingSuccess;
        }

        /// <summary>
        /// Queue에 삽입 (실제 데이터는 백그라운드 작업자가 서비스로 전송함)
        /// </summary>
        /// <param name="item">
        /// QueueItems를 상속하는 타입의 객체
        /// (어떤 종류의 타입이든 서비스로 보내려면 SutService쪽에 이 타입에 대한 명령 처리만 있으면 됨!)
        /// </param>
        private void AddToQueue(QueueItems item)
        {
            try
            {
                lock (QueueLock)
                {
                    // 큐의 크기가 무한대가 되는 것을 방지함.
                    if (DataQueue.Count < QUEUE_SIZE_LIMIT_COUNT)
                    {
                        DataQueue.Enqueue(item);
                    }
                    else
                    {
                        Serilog.Log.Warning("쿼리. 데이터 수집 페이지에서 이 로그가 보이시면 연결을 확인하시고, 만약 문제가 없다면 개발자에게 문의하세요.");
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "큐에 자료 넣는 함수에서 오류");
            }
        }

        //
        // 백그라운드 워커가 돌아가는 함수
        void WorkerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // MinValue makes the first pass of the loop read the registry at once.
            DateTime registryLastRefreshTimePoint = DateTime.MinValue;
            while (BackgroundWorkerWorking)
            {
                QueueItems item = null;
                lock (QueueLock)
                {
                    if (DataQueue.Count > 0)
                    {
                        // Dequeues under the lock and sends outside it, so AddToQueue callers are
                        // not blocked while a send retries.
                        item = DataQueue.Dequeue();
                    }
                }

                // 큐에 자료가 있으면 처리함.
                if (item != null)
                {
                    if (ImprovementProgramWatcher.IsSutUploadAllowed == true)
                    {
                        SendItemToService(item, true);
                    }
                    else
                    {
                        Serilog.Log.Information("SendItemToService: " + item.ToString() + "은 보내지 않음 (Improvement Program OFF)");
                    }
                }
                else
                {
                    // Sleeps only when the queue was empty, so a backlog drains without pauses.
                    System.Threading.Thread.Sleep(500); // idle
                }

                // 20초마다 레지스트리 상태를 확인함.
                if ((DateTime.Now - registryLastRefreshTimePoint).TotalSeconds >= 20.0)
                {
                    registryLastRefreshTimePoint = DateTime.Now;
                    ImprovementProgramWatcher.RegistryUpdate();
                }
            }
        }

        // RetryWhenFailed : 일반적으로 true이며 큐에 있는 값을 서비스로 전송할 때 실패시 재시도
        void SendItemToService(QueueItems item, bool RetryWhenFailed)
        {
            // Checked again here because the setting may have changed since the item was dequeued.
            // FlushQueue also calls this without the worker's own check.
            if (ImprovementProgramWatcher.IsSutUploadAllowed == false)
            {
                Serilog.Log.Information("SendItemToService: " + item.ToString() + "은 보내지 않음 (Improvement Program OFF 또는 곧 OFF될 것..)");
                return;
            }

            // item.SetQueueItemOnService()는 서비스에 값으로 넣으려는 처리를 구현한 메서드
            // 리턴 true면 서비스에 보내기 성공, false면 보내기 실패
            bool success_queue_item_to_service = false;
            int errorCount = 0;

            while (success_queue_item_to_service == false)
            {
                // A false return means the service call threw, so the loop retries the same item
                // in order and later items wait behind it.
                success_queue_item_to_service = item.SetQueueItemOnService();
                if (success_queue_item_to_service == false)
                {
                    if (RetryWhenFailed == true)
                    {
                        errorCount++;

                        // Dropping the shared proxy makes the next Proxy access build a new
                        // channel, so a retry never reuses a faulted one.
                        ResetServiceProxy();

                        // Logs the first 10 failures and then only every 60th. Once the 60 s waits
                        // start after the tenth failure, that is about one line per hour (failures
                        // 60, 120, ...).
                        if (errorCount <= 10 || errorCount % 60 == 0)
                        {
                            // 매 시간(=60분)마다 또는 매번 처음 10번까지만 로그 남기기.
                            Serilog.Log.Warning("서비스에 자료 보내기 재시도 " + errorCount);
                        }
                        // Wait 5 s between the first 10 attempts (about 50 s in all), then 60 s
                        // each. There is no attempt limit, so the worker stays on this item until
                        // it goes through or Dispose stops the worker.
                        System.Threading.Thread.Sleep(errorCount <= 10 ? 5000 : 60000);
                        if (BackgroundWorkerWorking == false)
                        {
                            // Dispose stopped the worker, so the item is given up.
                            break;
                        }
                    }
                    else
                    {
                        // With RetryWhenFailed false, the item is dropped after one failed
                        // attempt. FlushQueue relies on this to finish instead of blocking on
                        // retries.
                        Serilog.Log.Warning("FlushQueue()중이며 자료 보내기 실패하여 큐를 포기함.");
                        break;
                    }
                }
            } // while의 끝

        }

        // 
        // Service에 Dispatch하지 않은 데이터를 Flush하는 메서드.
        // 요청시 동기적 실행되며, Flush가 끝나기 전에는 리턴되지 않음.
        // 보내기에 실패한 자료는 재시도하지 않고 버림.
        public void FlushQueue()
        {
            Serilog.Log.Information("Serilog::SutBrick::FlushQueue() (Flushing data which's queued but not yet dispatched)");

            while (true)
            {
                // AddToQueue는 UI 스레드에서 실행되므로 락 걸어주지 않으면 접근 오류 발생.
                QueueItems item = null;
                lock (QueueLock)
                {
                    // 큐에 자료가 없을 때는 즉시 처리 중단
                    if (DataQueue.Count == 0)
                    {
                        break; // while (true)
                    }
                    else
                    {
                        item = DataQueue.Dequeue();
                    }
                }

                // With false, each remaining item gets one attempt and is dropped on failure.
                SendItemToService(item, false);
            }
        }

        // 
        // 서비스에 자료 보내기

        // Product Counter (간편 row 자료 저장용)
        public void IncreaseProductCounter(GroupSelector groupSelector, string valueName, double increment = 1.0f)
        {
            productCounterQueueItem queueItem = new productCounterQueueItem()
            {
                GroupSelector = groupSelector,
                ValueName = valueName,
                Increment = increment
            };

            AddToQueue(queueItem); // 큐에 삽입
        }

        // Application Definition Value value 타입 (double)
        public void SetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName, double value)
        {
            ApplicationValueQueueItem queueItem = new ApplicationValueQueueItem()
            {
                GroupSelector = groupSelector,
                ApplicationId = applicationId,
                ValueName = valueName,
                Value = value
            };

            AddToQueue(queueItem);
        }

        // Application Definition 여러개 값 보내기
        public void SetApplicationValues(
            GroupSelector groupSelector,
            string applicationId,
            string valueName,
            List<NameValuePair> values)
        {
            // A null list throws here. An empty list queues nothing.
            foreach (NameValuePair pair in values)
            {
                ApplicationValueQueueItem queueItem = new ApplicationValueQueueItem()
                {
                    GroupSelector = groupSelector,
                    ApplicationId = applicationId,
                    ValueName = pair.Name,
                    Value = pair.Value
                };

                AddToQueue(queueItem);
            }
        }

        // AppDef Value의 Characteristic (string type)
        public void SetApplicationCharacteristic(
            GroupSelector groupSelector,
            string applicationId,
            string characteristicName,
            string value)
        {
            ApplicationCharacteristicQueueItem queueItem = new ApplicationCharacteristicQueueItem()
            {
                GroupSelector = groupSelector,
                ApplicationId = applicationId,
                CharacteristicName = characteristicName,
                Value = value
            };

            AddToQueue(queueItem);
        }

        public void UpdateProductMinMaxAvgValue(
            GroupSelector groupSelector,
            string valueName,
            double value)
        {
            productMinMaxAvgValueQueueItem queueItem = new productMinMaxAvgValueQueueItem()
            {
                GroupSelector = groupSelector,
                ValueName = valueName,
                Value = value
            };

            AddToQueue(queueItem);
        }

        public void UpdateProductMinMaxAvgValues(
            GroupSelector groupSelector,
            List<NameValuePair> values)
        {
            // A null list throws here. An empty list queues nothing.
            foreach (NameValuePair pair in values)
            {
                productMinMaxAvgValueQueueItem queueItem = new productMinMaxAvgValueQueueItem()
                {
                    GroupSelector = groupSelector,
                    ValueName = pair.Name,
                    Value = pair.Value
                };

                AddToQueue(queueItem);
            }
        }

        // Product value의 타입 (string)
        public void SetProductValue(
            GroupSelector groupSelector,
            string valueName,
            string value)
        {
            StringProductValueQueueItem queueItem = new StringProductValueQueueItem()
            {
                GroupSelector = groupSelector,
                ValueName = valueName,
                Value = value
            };

            AddToQueue(queueItem);
        }

        // Product value의 타입 (numeric)
        public void SetProductValue(
            GroupSelector groupSelector,
            string valueName,
            double value)
        {
            NumericProductValueQueueItem queueItem = new NumericProductValueQueueItem()
            {
                GroupSelector = groupSelector,
                ValueName = valueName,
                Value = value
            };

            AddToQueue(queueItem);
        }

        //
        // Dispose pattern (IDisposable 인터페이스 구현)
        // https://msdn.microsoft.com/ko-kr/library/b1yfkh5e(v=vs.110).aspx
        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // 만약 프로그램이 마감되는 시점에 데이터 보내는 중이면 
                    // 마저 보내진 다음에 프로그램이 종료됨.
                    if (_proxy != null)
                    {
                        // The flush happens before the channel is closed, since sending goes
                        // through this proxy. If no proxy exists yet, queued items are not
                        // flushed.
                        FlushQueue();

                        var disposableProxy = _proxy as System.ServiceModel.IClientChannel;
                        if (disposableProxy != null)
                        {
                            try
                            {
                                disposableProxy.Close();
                            }
                            catch (FaultException fex)
                            {
                                Serilog.Log.Error(fex, "SUT 서비스 닫기 단계에서 FaultException(다시 연결 시도할 예정)");
                                // Abort after a failed Close releases the pipe without waiting for
                                // a graceful shutdown.
                                disposableProxy.Abort();
                                // Open하고 있는 서비스(Named Pipe)를 강제 닫기. 
                            }
                            catch (TimeoutException tex)
                            {
                                Serilog.Log.Error(tex, "SUT 서비스 닫기 단계에서 TimeoutException");
                                // Same as above: a Close that timed out leaves the channel to be
                                // aborted.
                                disposableProxy.Abort();
                                // Open하고 있는 서비스(Named Pipe)를 강제 닫기. 
                            }
                            catch (System.ServiceModel.CommunicationException cex)
                            {
                                Serilog.Log.Error(cex, "SUT 서비스 닫기 단계에서 CommunicationException");
                                disposableProxy.Abort();
                                // Open하고 있는 서비스(Named Pipe)를 강제 닫기. 
                            }
                        }
                    }

                    // Worker Watch
                    if (BackgroundWorkerWorking == true)
                    {
                        // Only signals the worker to stop; it does not wait for the current item.
                        BackgroundWorkerWorking = false;
                    }
                }

                // static 프록시를 초기화함. 다음에 Proxy를 사용할 때 다시 생성됨.
                _proxy = null;

                // (나중을 위해) Dispose 상태를 저장함.
                this.disposed = true;
            }
        }
    } // class SutConnect : IDisposable

    //
    // SUT 리스트에 있는 항목 하나를 담는 클래스
    public class NameValuePair
    {
        private string name;
        private double value;

        public string Name { get { return name; } set { name = value; } }

        public double Value { get { return value; } set { this.value = value; } }
    }

    /// <summary>
    /// Carries the new upload-allowed value raised by ImprovementProgramWatcher.
    /// </summary>
    public class SutUploadAllowedChangedEventArgs : EventArgs
    {
        private bool uploadAllowed;

        public bool UploadAllowed { get { return uploadAllowed; } private set { uploadAllowed = value; } }

        public SutUploadAllowedChangedEventArgs(bool uploadAllowed)
        {
            this.UploadAllowed = uploadAllowed;
        }
    }
} // namespace
