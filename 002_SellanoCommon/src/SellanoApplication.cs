/*
 * Sets up process-wide HTTP and logging behaviour, and routes NLog output into AsyncLogger through
 * one custom target. The SellanoApplication static constructor, triggered by OnAppStart, adjusts
 * ServicePointManager and touches ServerLoggingTarget. That class's own static constructor
 * registers the singleton target with a catch-all master rule. Level and selective-tracing calls
 * rewrite that rule or add extra per-logger rules, then reassign LogManager.Configuration so NLog
 * applies them. Each event written to the target passes a per-context trace check and a
 * DupMessageFilter before it reaches AsyncLogger.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Sellano.Common.vAccess;


namespace Sellano.Common
{
    public class SellanoApplication
    {
        public const string AppsUrl = "https://apps.portal.example";
        public const string ErrorSessionExpired = "Session expired";

        /// <summary>
        /// Runs once, before the class is first used, and the settings below apply to every later
        /// ServicePointManager-managed connection in the process.
        /// </summary>
        static SellanoApplication()
        {
            // Without the 100-Continue handshake, request bodies are sent at once instead of
            // waiting for the server's interim reply.
            ServicePointManager.Expect100Continue = false;
            // Enables TLS 1.0, 1.1 and 1.2 together, and the assigned set replaces whatever
            // protocols were enabled before.
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls
                | SecurityProtocolType.Tls11
                | SecurityProtocolType.Tls12;

            // Reaching Instance runs the target's static constructor, which registers the target
            // with NLog. The target already starts at Info, so this call returns without
            // reconfiguring.
            ServerLoggingTarget.Instance.SetLevel(LogLevel.Info);
        }

        //HACK: just to load static constructor
        public static void OnAppStart()
        {
        }

        /// <summary>
        /// Release queued logs before exit.
        /// The current behavior of AsyncLogger is to process the queued logs and generate a final audit.
        /// </summary>
        public static void OnAppTerminate()
        {
            AsyncLogger.Instance.Dispose();
        }
    }

    /// <summary>
    /// The type property will be used in designating what kind of action needs to be taken
    /// </summary>
    public class LogMessage
    {
        public string Type { get; set; }
        public string Message { get; set; }

        public object Context { get; set; }
        public DateTime Time { get { return _time; } }

        /// <summary>
        /// Captured in local time when the message object is constructed, not when it is written
        /// out.
        /// </summary>
        readonly DateTime _time = DateTime.Now;
    }

    /// <summary>
    /// Target for NLog
    /// </summary>
    public class ServerLoggingTarget : TargetWithLayout
    {
        /// <summary>
        /// Mirrors the minimum level of _masterRule. Both start at Info, which lets SetLevel skip
        /// reconfiguring when the level is unchanged.
        /// </summary>
        private NLog.LogLevel _currentLevel = NLog.LogLevel.Info;
        private static readonly ServerLoggingTarget instance;
        private LoggingRule _masterRule;
        /// <summary>
        /// When true, Write drops messages that DupMessageFilter rejects; it is exposed publicly
        /// through RemoveDuplicates.
        /// </summary>
        internal bool Dedup = true;
        DupMessageFilter _filter = new DupMessageFilter();

        public static ServerLoggingTarget Instance { get { return instance; } }

        /// <summary>
        /// Type should be the same as server side tPass
        /// </summary>
        public static object CurrentContext
        {
            // Stored under the "cid" key of NLog's mapped diagnostics context, which is kept per
            // thread. Write treats it as a tracing id only when the stored object is a boxed long.
            get { return MappedDiagnosticsContext.GetObject("cid"); }
            set { MappedDiagnosticsContext.Set("cid", value); }
        }

        /// <summary>
        /// Ordered from most to least verbose; SetRuleLevel walks this list to switch each level on
        /// or off for a rule.
        /// </summary>
        private static readonly NLog.LogLevel[] allLevels = new[]
        {
            NLog.LogLevel.Trace, NLog.LogLevel.Debug, NLog.LogLevel.Info,
            NLog.LogLevel.Warn, NLog.LogLevel.Error, NLog.LogLevel.Fatal
        };

        static ServerLoggingTarget()
        {
            // The layout puts the logger name before the message and appends the exception's
            // message, type and stack trace, each on its own line.
            instance = new ServerLoggingTarget() {
                Layout = "${logger}: ${message}    ${exception:format=message,type,stacktrace:separator=\n}",
                Name = "APPSRULES",
            };

            // Reuses any existing configuration, so targets set up elsewhere are kept; the master
            // rule sends every logger at Info or above to this target.
            var config = LogManager.Configuration ?? new LoggingConfiguration();
            config.AddTarget("APPSRULES", instance);
            var masterRule = new LoggingRule("*", NLog.LogLevel.Info, instance);
            config.LoggingRules.Add(masterRule);
            // Kept so that later edits can change its level and so that the removable selective
            // rules can be told apart from it.
            instance._masterRule = masterRule;
            LogManager.Configuration = config;
        }

        /// <summary>
        /// Accepts any casing, such as "warn" or "WARN". Null, empty or unknown names leave the
        /// level as it is, because parse errors are swallowed.
        /// </summary>
        public static void SetLevel(string level)
        {
            if (string.IsNullOrEmpty(level)) return;

            try {
                var nlogLevel = ParseLevel(level);
                instance.SetLevel(nlogLevel);
            } catch { // NLog.LogLevel.FromString doesn't throw a nice exception
            }
        }

        public static void SetSelectiveTracing(string expr)
        {
            instance._SetSelectiveTracing(expr);
        }

        public static bool RemoveDuplicates
        {
            get { return instance.Dedup; }
            set { instance.Dedup = value; }
        }

        /// <summary>
        /// Only the master rule changes here; selective tracing rules keep their own Trace minimum.
        /// </summary>
        internal void SetLevel(NLog.LogLevel level)
        {
            if (level == _currentLevel) return;

            _currentLevel = level;
            SetRuleLevel(_masterRule, level);

            // re-configure to apply changes (which are scaringly intrusive)
            LogManager.Configuration = LogManager.Configuration;
        }

        /// <summary>
        /// Enables every level at or above the given one and disables the rest. For Warn, this
        /// turns Trace, Debug and Info off and turns Warn, Error and Fatal on.
        /// </summary>
        static void SetRuleLevel(LoggingRule rule, NLog.LogLevel level)
        {
            foreach (var verbose in allLevels) {
                if (verbose < level) {
                    if (rule.IsLoggingEnabledForLevel(verbose)) {
                        rule.DisableLoggingForLevel(verbose);
                    }
                } else {
                    if (!rule.IsLoggingEnabledForLevel(verbose)) {
                        rule.EnableLoggingForLevel(verbose);
                    }
                }
            }
        }

        static NLog.LogLevel ParseLevel(string level)
        {
            // Uppercases the first letter and lowercases the rest, so "dEBUG" becomes "Debug". An
            // empty string throws here, which callers either guard against or catch.
            var normalized = char.ToUpper(level[0]) + level.Substring(1).ToLower();
            return NLog.LogLevel.FromString(normalized);
        }

        /// <summary>
        /// Configure rule-specific minimum levels.
        /// </summary>
        /// <param name="keyValuePairs">logger to level. Examples:
        /// "*:Warn,Com.Sellano.vAccessPortal.Controllers.*:Debug"</param>
        [Obsolete("too cumbersome to use")]
        public static void SetSelectiveLogging(string keyValuePairs)
        {
            if (string.IsNullOrEmpty(keyValuePairs)) return;

            var selects = StringDataUtil.DecomposeData(keyValuePairs);
            instance.SetSelectiveLogging(selects);
        }

        [Obsolete("do not use")]
        internal void SetSelectiveLogging(IDictionary<string,string> selects)
        {
            // remove all selective settings
            var config = LoggingConfiguration;
            // Removes every non-master rule that targets this instance, which also discards the
            // rules added by selective tracing.
            var togglableRules = config.LoggingRules
                .Where(r => r.Targets.Contains(this) && r != _masterRule)
                .ToList();
            
            foreach (var togglableRule in togglableRules) {
                config.LoggingRules.Remove(togglableRule);
            }

            // configure selective settings
            if (selects != null) {
                foreach (var e in selects) {
                    try {

                        var logger = e.Key;
                        if (string.IsNullOrEmpty(logger)) continue;

                        var nlogLevel = ParseLevel(e.Value);
                        config.LoggingRules.Add(
                            new LoggingRule(logger, nlogLevel, this));

                    } catch {
                    }
                }
            }

            // load the new configuration
            LogManager.Configuration = LogManager.Configuration;
        }

        private long _selectiveTracingId;
        private string _prevSelectiveTracing;

        /// <summary>
        /// Entries are separated by commas or newlines. "#n" sets the context id whose trace events
        /// may pass, and any other entry becomes a logger pattern routed here from Trace up. For
        /// "App.Data.*,#42", loggers under App.Data log at Trace, and only trace events whose
        /// context id is 42 are written.
        /// </summary>
        void _SetSelectiveTracing(string expr)
        {
            // An unchanged expression returns here, which avoids rebuilding the rules and
            // reconfiguring NLog.
            if (expr == _prevSelectiveTracing) return;

            _prevSelectiveTracing = expr;
            // Reset first, so an expression with no "#" entry, or with an unparsable one, leaves
            // the id at 0, and Write then blocks all trace events.
            _selectiveTracingId = 0;

            var config = LoggingConfiguration;
            // The previous selective rules are removed (the master rule is kept) before new ones
            // are added, so each call replaces the whole set.
            var togglableRules = config.LoggingRules
                .Where(r => r.Targets.Contains(this) && r != _masterRule)
                .ToList();
            
            foreach (var togglableRule in togglableRules) {
                config.LoggingRules.Remove(togglableRule);
            }

            if (!string.IsNullOrEmpty(expr)) {

                var arr = expr.Split(CommaAndNewline, StringSplitOptions.RemoveEmptyEntries);
                var levelTrace = NLog.LogLevel.Trace;
                foreach (var e in arr) {
                    var k = e.Trim();
                    if (k.StartsWith("#")) {
                        try {
                            // Any long is accepted: -1 lets every trace event through, and text
                            // that fails to parse keeps the id at 0.
                            _selectiveTracingId = long.Parse(k.Substring(1));
                        } catch {
                        }
                    } else {
                        config.LoggingRules.Add(
                            new LoggingRule(k, levelTrace, this));
                    }
                }
            }

            LogManager.Configuration = LogManager.Configuration;
        }

        private readonly static char[] CommaAndNewline = new[] { ',', '\n' };

        protected override void Write(LogEventInfo logEvent)
        {
            // Rendered before filtering, so the duplicate check compares the full text, including
            // the logger name and exception details.
            var message = Layout.Render(logEvent);
            var cid = CurrentContext as long?;

            // A trace event is written only when the id is -1, or when the id is positive and
            // equals the current thread's context id; with the default 0, every trace event is
            // dropped. Other levels skip this check.
            if (logEvent.Level == NLog.LogLevel.Trace
                && _selectiveTracingId != -1) {
                if (!(_selectiveTracingId > 0 && cid.HasValue
                    && _selectiveTracingId == cid.GetValueOrDefault()))
                {
                    return;
                }
            }

            // Turning Dedup off bypasses the filter completely, so its counts stop being updated
            // too.
            if (!Dedup || _filter.Include(message)) {
                // The type string is "NLog." plus the level name, for example "NLog.Warn".
                AsyncLogger.Instance.Log("NLog."+logEvent.Level, message, CurrentContext); //dumps the log to trace
            }
        }
    }

    /// <summary>
    /// Suppresses repeats of the same text using a short list of time windows, with the newest
    /// window first.
    /// </summary>
    public class DupMessageFilter
    {
        /// <summary>
        /// Length of one window in seconds; Depth is how many windows are kept, the current one
        /// included.
        /// </summary>
        public int Period = 30; // seconds
        public int Depth = 3;

        public bool Include(string logMessage)
        {
            // A new window starts on the first call after the cutoff. Because _nextCutoff begins
            // at construction time, the very first call always creates one.
            if (DateTime.Now >= _nextCutoff) {
                // If more than 5 * Period seconds (150 with the defaults) have passed since the
                // cutoff, the older windows are dropped so that stale counts cannot suppress
                // messages.
                if (DateTime.Now > _nextCutoff.AddSeconds(5 * Period)) {
                    _sample.Clear(); // old trunk
                }
                _sample.Insert(0, new Dictionary<string, int>());
                if (_sample.Count > Depth) {
                    // Trims the list to the newest Depth windows, so a fourth window pushes out
                    // the oldest.
                    _sample.RemoveRange(Depth, _sample.Count - Depth);
                }
                _nextCutoff = DateTime.Now.AddSeconds(Period);
            }

            // Exclude if appeared twice in current list
            if (!_sample[0].ContainsKey(logMessage)) {
                _sample[0][logMessage] = 1;
            } else {
                var currentCount = _sample[0][logMessage]+1;
                _sample[0][logMessage] = currentCount;
                if (currentCount >= 2) return false;
            }
            // Across windows, a message is excluded once its total count reaches the number of
            // windows held. With three windows, one sighting in each of the two older ones plus
            // this one totals 3 and is dropped, while a single earlier sighting totals 2 and
            // passes.
            if (_sample.Count > 1) {
                var sum = 0;
                foreach (var list in _sample) {
                    if (list.ContainsKey(logMessage)) {
                        sum += list[logMessage];
                    }
                }
                if (sum >= _sample.Count) return false;
            }

            return true;
        }

        /// <summary>
        /// The newest window sits at index 0, and each window maps message text to its count within
        /// that window.
        /// </summary>
        readonly List<Dictionary<string, int>> _sample =
            new List<Dictionary<string, int>>();

        DateTime _nextCutoff = DateTime.Now;
    }
}
