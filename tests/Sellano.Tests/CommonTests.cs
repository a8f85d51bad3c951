/*
 * Tests the expression evaluator's ${} macros with transforms, defaults and conditional blocks,
 * and its #{} lookups into XML data sources. They also cover symmetric encryption and the cipher
 * factory, schedule specs, zip and key=value string helpers, and the feature repository's
 * per-application lists. The last test sends log messages through the application's logging
 * start-up and collects them with a Trace listener. Values reach the evaluator through resolvers:
 * DictionaryResolver serves fixed values, and SimpleResolver adds data sources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using NLog;
using Sellano.Common;
using Sellano.Common.Expression;
using Xunit;

namespace Sellano.Tests
{
    public class ExpressionTests
    {
        /// <summary>
        /// Gives null for unknown names, which the evaluator treats as unresolved, so a ?? default
        /// applies or VariableNotResolvedException is thrown.
        /// </summary>
        private class DictionaryResolver : IMacroResolver
        {
            private readonly Dictionary<string, object> _values;

            public DictionaryResolver(Dictionary<string, object> values)
            {
                _values = values;
            }

            public object Resolve(string variableName)
            {
                object v;
                return _values.TryGetValue(variableName, out v) ? v : null;
            }
        }

        /// <summary>
        /// A string, a DateTime, a numeric string, and two boolean-like strings for the conditional
        /// tests.
        /// </summary>
        private static readonly IMacroResolver Macros = new DictionaryResolver(new Dictionary<string, object>
        {
            { "name", "codec" },
            { "when", new DateTime(2024, 3, 5, 14, 7, 0) },
            { "rate", "12.6" },
            { "on", "true" },
            { "off", "0" },
        });

        [Fact]
        public void MacroWithDefaultAndTransform()
        {
            // Traced: name with [u] becomes "CODEC"; missing with ??'fallback' becomes "fallback";
            // rate "12.6" with [f.0] is formatted with no decimals and rounds to "13".
            Assert.Equal("CODEC-fallback-13", ExpressionUtil.Eval(Macros, "${name[u]}-${missing??'fallback'}-${rate[f.0]}"));
            Assert.Equal("2024-03-05 14:07", ExpressionUtil.Eval(Macros, "${when[d(yyyy-MM-dd HH:mm)]}"));
            // A date format with no closing parenthesis is not applied; the DateTime comes out in
            // a default text form instead.
            Assert.Equal("03/05/2024 14:07:00", ExpressionUtil.Eval(Macros, "${when[d(yyyy]}"));
        }

        [Fact]
        public void ConditionalMacro()
        {
            // The block between if and else is kept when the variable is "true" and dropped for
            // "0", where the else part is used.
            Assert.Equal("a-yes-b", ExpressionUtil.Eval(Macros, "a-${v:if on}yes${v:else}no${v:endif}-b"));
            Assert.Equal("a-no-b", ExpressionUtil.Eval(Macros, "a-${v:if off}yes${v:else}no${v:endif}-b"));
            Assert.Equal("plain", ExpressionUtil.Eval(Macros, "${v:x??'plain'}"));
        }

        [Fact]
        public void UnresolvedMacroWithoutDefaultFails()
        {
            Assert.Throws<VariableNotResolvedException>(() => ExpressionUtil.Eval(Macros, "${missing}"));
        }

        [Fact]
        public void DataSourceReadByXPath()
        {
            var definition = new XstDataSourceDefinition
            {
                XPath = new[] { new XstXPath { name = "model", path = "/status/model" } }
            };
            // The definition names the XPath "/status/model" as "model". The document is
            // registered under "codec", so #{codec:model} uses the named path and
            // #{codec:'/status/calls'} a literal one.
            var dataResolver = new DataResolver(definition);
            dataResolver.AddImmediate("codec", new System.Xml.XPath.XPathDocument(new StringReader("<status><model>SX80</model><calls>2</calls></status>")));
            var resolver = new SimpleResolver(dataResolver, Macros);
            Assert.Equal("SX80 has 2 calls", ExpressionUtil.Eval(resolver, "#{codec:model} has #{codec:'/status/calls'} calls"));

            // Concat would throw on null, so DataSource is non-null by this point. The added
            // source's location is an expression pointing at a node that does not exist, so the
            // lookup finds nothing and the ?? default is used.
            definition.DataSource = definition.DataSource.Concat(new[] { new XstDataSource { name = "none", location = "#{codec:'/status/none'}" } }).ToArray();
            Assert.Equal("fallback", ExpressionUtil.Eval(resolver, "#{none:'/x'??'fallback'}"));
        }
    }

    public class EncryptionTests
    {
        [Fact]
        public void SymmetricEncryptRoundTrip()
        {
            var cipher = SymmetricEncrypt.Encrypt("secret pass");
            Assert.NotEqual("secret pass", cipher);
            Assert.Equal("secret pass", SymmetricEncrypt.Decrypt(cipher));
            // EncryptedString built from plain text exposes ciphertext, and one built from that
            // ciphertext must give back the same plain text.
            var encrypted = new EncryptedString("secret pass", EncryptedString.Status.Plaintext);
            Assert.Equal("secret pass", new EncryptedString(encrypted.Ciphertext, EncryptedString.Status.Ciphertext).Plaintext);

            string plain = Path.GetTempFileName(), decrypted = Path.GetTempFileName();
            File.WriteAllText(plain, "not a ciphertext");
            // Decrypting a file whose content is not ciphertext throws CryptographicException.
            Assert.Throws<System.Security.Cryptography.CryptographicException>(() => SymmetricEncrypt.Decrypt(plain, decrypted));
            File.Delete(plain);
            File.Delete(decrypted);
        }

        [Fact]
        public void SimpleCipherRoundTripAndUnknownCipher()
        {
            var cipher = CipherFactory.Create("SimpleCipher", "token");
            var text = cipher.Encrypt("p@ss word");
            Assert.NotEqual("p@ss word", text);
            Assert.Equal("p@ss word", cipher.Decrypt(text));
            // An unknown cipher name gives a cipher whose Encrypt returns the text unchanged.
            Assert.Equal("p@ss word", CipherFactory.Create("Other", "token").Encrypt("p@ss word"));
        }
    }

    public class UtilityTests
    {
        [Fact]
        public void ScheduleSpecNextRun()
        {
            // With the last run at 03:00 this spec gives 02:30 on the next day; "I600" alone gives
            // the last run plus 600 s; "2:30" is rejected.
            var spec = ScheduleSpec.Parse("0230I86400");
            var last = new DateTime(2024, 5, 1, 3, 0, 0, DateTimeKind.Local);
            var next = spec.Next(last, TimeZoneInfo.Local);
            Assert.Equal(new DateTime(2024, 5, 2, 2, 30, 0), next);
            Assert.Equal(last.AddSeconds(600), ScheduleSpec.Parse("I600").Next(last, TimeZoneInfo.Local));
            Assert.Throws<Exception>(() => ScheduleSpec.Parse("2:30"));

            // the last run and today on either side of a daylight saving change
            var berlin = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
            // Picks a date within the last 12 months whose Berlin UTC offset differs from today's,
            // so the last run and now lie on opposite sides of a daylight saving change. First
            // throws if no such month exists, and the next run must still fall at 03:00 local
            // time.
            var before = Enumerable.Range(1, 12).Select(m => DateTime.Now.AddMonths(-m))
                .First(d => berlin.GetUtcOffset(d) != berlin.GetUtcOffset(DateTime.Now));
            var run = TimeZoneInfo.ConvertTime(ScheduleSpec.Parse("0300I86400").Next(before, berlin), berlin);
            Assert.Equal(3, run.Hour);
        }

        [Fact]
        public void ZipRoundTrip()
        {
            var text = string.Concat(Enumerable.Repeat("codec status line\n", 200));
            // 200 repeated lines must compress to fewer bytes than the text, and unzipping to a
            // file must give the text back as UTF-8.
            var zipped = ZipUtil.Zip(text);
            Assert.True(zipped.Length < text.Length);
            var file = Path.GetTempFileName();
            ZipUtil.UnzipToFile(zipped, file);
            Assert.Equal(text, Encoding.UTF8.GetString(StreamUtil.LoadFile(file)));
            File.Delete(file);
        }

        [Fact]
        public void StringDataComposeDecomposeMerge()
        {
            // Values containing ';', the pair separator, must survive a compose and decompose
            // round trip.
            var data = StringDataUtil.ComposeData(new Dictionary<string, string> { { "a", "1;2" }, { "b", "x" } });
            var back = StringDataUtil.DecomposeData(data);
            Assert.Equal("1;2", back["a"]);
            // Keys in the second string override the first and new keys are appended. Keys match
            // only whole names, so "a" does not touch "ba", and a missing trailing ';' still gives
            // output ending in ';'.
            Assert.Equal("a=1;b=9;c=3;", StringDataUtil.MergeData("a=1;b=2;", "b=9;c=3;"));
            Assert.Equal("ba=1;a=1;", StringDataUtil.MergeData("ba=1;", "a=1"));
            Assert.Equal("ba=1;a=2;", StringDataUtil.MergeData("ba=1;a=1;", "a=2"));
        }

        [Fact]
        public void FeatureRepositoryListsPerApplication()
        {
            // Five features for the video call center, every VOI feature tagged VOI, and a total
            // count equal to the sum of the five per-application lists.
            var repository = new SellanoFeatureRepository();
            Assert.Equal(5, repository.VideoCallCenterAvailableFeatures.Count);
            Assert.All(repository.VOIAvailableFeatures, f => Assert.Equal(SellanoApplicationType.VOI, f.SellanoApplicationType));
            Assert.Equal(repository.AvailableFeatures.Count,
                repository.VideoCallCenterAvailableFeatures.Count + repository.VOIAvailableFeatures.Count
                + repository.vControlPROAvailableFeatures.Count + repository.vControlAgentAvailableFeatures.Count
                + repository.vControlServerAvailableFeatures.Count);
        }
    }

    public class LoggingTests
    {
        /// <summary>
        /// Only WriteLine is collected and Write is ignored. Lines may arrive from a logging
        /// thread, hence the lock.
        /// </summary>
        private class CollectingListener : TraceListener
        {
            public readonly List<string> Lines = new List<string>();

            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                lock (Lines)
                {
                    Lines.Add(message);
                }
            }
        }

        [Fact]
        public void ServerLoggingTargetHandsLinesToAsyncLoggerWithoutDuplicates()
        {
            var listener = new CollectingListener();
            Trace.Listeners.Add(listener);
            // OnAppStart sets up logging and OnAppTerminate flushes it. Three identical messages
            // must reach the listener once, and the first message once as well.
            SellanoApplication.OnAppStart();
            var logger = LogManager.GetLogger("LoggingTests");
            logger.Info("first line");
            logger.Info("repeated line");
            logger.Info("repeated line");
            logger.Info("repeated line");
            SellanoApplication.OnAppTerminate();
            Trace.Listeners.Remove(listener);
            Assert.Single(listener.Lines, l => l.Contains("LoggingTests: first line"));
            Assert.Single(listener.Lines, l => l.Contains("LoggingTests: repeated line"));
        }
    }
}
