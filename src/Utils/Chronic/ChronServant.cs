/*
 * Base for a recurring job whose subclass supplies Serve. ServeExclusiveWithWaiting passes the
 * lock-taking serve() into serve(ServantAction). Under SinceWorkBegin that method moves
 * _nextLaunch on before the work; under SinceWorkFinished it does so after the work, even on
 * failure. Exceptions end in HandleException or the log and never leave the call, and
 * millisecondsToNextLaunchFromDate reports how far off the next run is.
 */
using System;

namespace Utils.Chronic
{
    public abstract class ChronServant : MarshalByRefObject
    {
        public delegate void ServantAction();

        public enum ServantRestDelayStrategy
        {
            //Засчитывать время, когда слуга работает
            SinceWorkBegin = 0,
            //Не засчитывать время, когда слуга работает
            SinceWorkFinished = 1,
        }

        private static DateTime _default = DateTime.MinValue;
        private readonly string _name;
        private readonly object _servantLock = new object();
        private readonly object _stateLock = new object();

        private readonly DateTime _start = _default;

        private readonly TimeSpan _delay = TimeSpan.FromDays(365.0);

        private readonly ChronType _type = ChronType.All;
        /// <summary>
        /// Compared with DateTime.UtcNow, so start is read as a UTC time.
        /// </summary>
        private DateTime _nextLaunch = _default;
        private bool _registered;
        private ServantRestDelayStrategy _restDelayStrategy;

        /// <summary>
        /// _nextLaunch starts at start, so the first run is due at start. After that it always
        /// holds the next due time, which millisecondsToNextLaunchFromDate reads.
        /// </summary>
        protected ChronServant(DateTime start, TimeSpan every, ChronType type, ServantRestDelayStrategy restStrategy, string name)
        {
            _start = start;
            _nextLaunch = _start;
            _delay = every;
            _type = type;
            _name = name;
            _restDelayStrategy = restStrategy;
        }

        public string ServantName
        {
            get { return _name; }
        }
        public ServantRestDelayStrategy RestStrategy { set { _restDelayStrategy = value; }}
        public bool IsRegistered
        {
            get { lock (_stateLock) return _registered; }
            protected set { lock (_stateLock) _registered = value; }
        }

        /// <summary>
        /// SinceWorkBegin steps whole periods from the last due time until it passes now, so missed
        /// runs are skipped and the phase is kept: start 10:00, every 15 min, now 10:40 gives
        /// 10:15, 10:30, then 10:45.
        /// </summary>
        private void postponeNextLaunch()
        {
            switch (_restDelayStrategy)
            {
                case ServantRestDelayStrategy.SinceWorkBegin:
                    while (_nextLaunch <= DateTime.UtcNow)
                    {
                        _nextLaunch = _nextLaunch.Add(_delay);
                    }
                    break;
                case ServantRestDelayStrategy.SinceWorkFinished:
                    _nextLaunch = DateTime.UtcNow.Add(_delay);
                    break;
            }
        }

        private void serve(ServantAction c)
        {
            if (_restDelayStrategy == ServantRestDelayStrategy.SinceWorkBegin)
                postponeNextLaunch();
            try
            {
                c();
            }
            finally
            {
                // Runs in finally, so a failing job still waits a full period before the next try.
                if (_restDelayStrategy == ServantRestDelayStrategy.SinceWorkFinished)
                    postponeNextLaunch();
            }
        }
        public void ServeExclusiveWithWaiting()
        {
            try
            {
                // The parameterless serve overload is the ServantAction here, so the rescheduling
                // wraps the locked Serve call and a concurrent caller waits on _servantLock.
                serve(serve);
            }
            catch (Exception e)
            {
                // Exceptions thrown by a HandleException override are logged here and go no
                // further.
                try
                {
                    HandleException(e);
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex);
                }
            }
        }
        public bool CanWorkInCurrentState(ChronType currentType)
        {
            // ChronType.All matches every state; any other value needs an exact match.
            if (_type == ChronType.All) return true;
            return _type == currentType;
        }
        protected virtual void HandleException(Exception ex)
        {
            Logger.WriteException(ex);
        }
        public double millisecondsToNextLaunchFromDate(DateTime checkTime)
        {
            // Negative when the launch is overdue: next launch 10:45:00 checked at 10:45:30 gives
            // -30000.
            return _nextLaunch.Subtract(checkTime).TotalMilliseconds;
        }
        protected void WriteDebugText(string format, params object[] args)
        {
        }
        protected internal virtual void OnRegistered()
        {
            IsRegistered = true;
        }
        protected internal virtual void OnUnregistered()
        {
            IsRegistered = false;
        }
        private void serve()
        {
            lock (_servantLock) Serve();
        }
        public abstract void Serve();
    }
}
