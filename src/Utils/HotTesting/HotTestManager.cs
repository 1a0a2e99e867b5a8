using System;
using System.Collections.Generic;
using System.IO;

namespace Utils.HotTesting {
    ///<summary>
    ///
    /// Manage the global (meta)data about the testing system, running
    /// tests, logging, lazy loading of preconditions etc.
    /// 
    ///</summary>
    public class HotTestManager : MarshalByRefObject {

       #region Singleton Helpers

       private static HotTestManager defaultInstance;
       /// <summary>
       /// Static, so every manager, not just the singleton, shares this one lock for creation and
       /// for both collections.
       /// </summary>
       private static object syncRoot = new object();

       /// below are the cross appdomain access singleton
       /// helpers. They are exposed for conviencies, and not every one
       /// meant to be really used.

       public string Machine {
          get {
             return machine;
          }
       }

       public string Session {
          get {
             return session;
          }
       }

       public HotTestHelper Helper {
          get {
             return helper;
          }
       }

       public string RelativePath {
          get {
             return relativePath;
          }
       }

       /// the singleton access point.
       public static HotTestManager Instance {
          get {
             lock (syncRoot) {
                if (defaultInstance == null) {
                   defaultInstance = new HotTestManager("hottest_output");

                   // Publishes the singleton so other application domains can reach it through the
                   // provider; until Instance is first read, the provider returns null.
                   HotTestManagerProvider.ManagerInstance = defaultInstance;
                }
             }

             return defaultInstance;
          }
       }

       #endregion

       #region Public Methods

       /// Enqueue a precondition. Notice it only register the
       /// precondition, the precondition itself will only be init'd
       /// and evaluate when it is explictly asked for.
       public void Enqueue(IHotTestPrecondition precondition) {
          lock (syncRoot) {
             // Dictionary.Add throws ArgumentException if a precondition with the same name is
             // already registered.
             preconditions.Add(precondition.Name, precondition);
          }
       }

       /// Enqueue a test.
       public void Enqueue(IHotTest test) {
          lock (syncRoot) {
             Tests.Add(test);
          }
       }

       /// remove a test or a precondition.
       public void Remove(TestDependency dependency) {
          lock (syncRoot) {
             // Matches are gathered first, since removing from a List while enumerating it throws
             // InvalidOperationException.
             List<IHotTest> toBeRemoved = new List<IHotTest>();
             foreach (IHotTest test in Tests) {
                if (test.Dependency == dependency) {
                   toBeRemoved.Add(test);
                }
             }

             foreach (IHotTest test in toBeRemoved) {
                Tests.Remove(test);
             }

             // Same two-pass removal, because a Dictionary cannot be changed while its keys are
             // enumerated.
             List<string> preconditionToBeRemoved = new List<string>();
             foreach (string key in preconditions.Keys) {
                if (preconditions[key].Dependency == dependency) {
                   preconditionToBeRemoved.Add(key);
                }
             }

             foreach (string key in preconditionToBeRemoved) {
                preconditions.Remove(key);
             }
          }
       }

       /// Get a precondition. If the precondition is not yet calced,
       /// then calculate it. Otherwise, get the cached copy. This
       /// method will make sure it stops if a precondition is
       /// missing, or re-error. during the fullfilling process, if
       /// some precondition being asked for are missing or dependent
       /// precondition error, then this precondition will also error.
       public object AssertPrecondition(String name) {
          lock (syncRoot) {
             // The lock is held while Fullfill runs, and Fullfill receives this manager, so a
             // precondition may ask for others through AssertPrecondition; the lock is re-entrant,
             // so these nested calls on the same thread do not deadlock.
             if (!preconditions.ContainsKey(name)) {
                throw new InvalidOperationException($"precondition {name} not defined!");
             }

             // An errored precondition is never fulfilled again; every later request throws
             // straight away.
             if (preconditions[name].State == PreconditionState.Error) {
                throw new InvalidOperationException($"cached precondition error; error:{preconditions[name].Result}!");
             }

             if (preconditions[name].State == PreconditionState.Met) {
                return preconditions[name].Result;
             }
             else {
                preconditions[name].Fullfill(this);

                if (preconditions[name].State == PreconditionState.Met) {
                   return preconditions[name].Result;
                }
                else {
                   throw new InvalidOperationException($"precondition {name} error with result {preconditions[name].Result}!");
                }
             }
          }
       }

       /// Run all tests matching the given severity and dependency,
       /// log the results into a timestamped folder and return the
       /// path of the log file. This function blocks until all
       /// testing is finished.
       public string Run(TestSeverity severity, TestDependency dependency, string machineName, string session) {
          machine = machineName;
          this.session = session;

          // The folder name has one-second resolution; two runs in the same second share a folder,
          // and FileMode.Create truncates the earlier output.txt.
          string time = DateTime.Now.ToString("yyyyMMdd_HHmmss");
          string dir = Path.Combine(relativePath, time);
          Directory.CreateDirectory(dir);

          string logFile = Path.Combine(dir, "output.txt");
          using (FileStream fs = File.Open(logFile, FileMode.Create)) {
             StreamWriter sw = new StreamWriter(fs);
             // A new helper is created for each run, and tests log through it into this run's
             // file.
             helper = new HotTestHelper(sw);

             sw.WriteLine("- Loading Configuration...");

             int testCount = 0;
             int passCount = 0;

             /// Run all tests.
             sw.WriteLine("- Running Tests...");
             lock (syncRoot) {
                foreach (IHotTest test in Tests) {
                   // A test must match both severity and dependency exactly.
                   if (test.Severity == severity && dependency == test.Dependency) {
                      ++testCount;
                      if (test.Run(this) == TestOutcome.Success) {
                         ++passCount;
                      }
                   }
                }

             }

             sw.WriteLine("- Generating Test Report...");
             // With no matching tests, 0 == 0, so the summary reads "Success!".
             helper.LogSummary((testCount == passCount ? "Success!" : "Failure!"), testCount, passCount);

             sw.WriteLine($"Test finished on {DateTime.Now}!");

             sw.WriteLine("+++hottest_end&&&");
             // The writer buffers, so nothing reaches the file until this flush, which must happen
             // before the stream closes.
             sw.Flush();
             fs.Flush();
          }

          return logFile;
       }

       #endregion

       #region Private Fields

       private readonly List<IHotTest> Tests = new List<IHotTest>();
       private readonly Dictionary<string, IHotTestPrecondition> preconditions = new Dictionary<string, IHotTestPrecondition>();

       private String relativePath;
       private String machine;
       private String session;

       private HotTestHelper helper;

       #endregion

       #region Constructors

       public HotTestManager(String relativePath) {
          this.relativePath = relativePath;
       }

       #endregion

    } // end class HotTestManager

    // A provider of the manager instance. Being a MarshalByRefObject,
    // it can be reached from other appdomains to get the manager.
    public class HotTestManagerProvider : MarshalByRefObject, IHotTestManagerProvider {
       /// <summary>
       /// Only the Instance getter sets this.
       /// </summary>
       public static HotTestManager ManagerInstance;

       public HotTestManager GetManager() {
          return ManagerInstance;
       }
    } // end class HotTestManagerProvider
} // end namespace Utils.HotTesting
