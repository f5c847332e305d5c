/*
 * Reads a command file, turns each non-blank line into a job, and runs the jobs as child processes
 * on a fixed pool of worker threads. Lines starting with "echo " are not run; their text is
 * printed before the next command starts. Process queues all jobs, then calls Schedule once, which
 * releases the workers. It then waits until every job has ended or one exits nonzero. The program
 * exits with the queue's exit code: zero, or the code of a failing command.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Collections;

namespace cmdparallel
{
  class Program
  {
    static void Main(string[] args)
    {
      // Expects exactly two arguments: the command file path and the worker count, which int.Parse
      // reads.
      if (args.Length != 2)
      {
        Console.WriteLine("Invalid argumens");
        Environment.Exit(1);
      }

      string cmdfile = args[0];
      int maxparallel = int.Parse(args[1]);

      Parallel p = new cmdparallel.Parallel();
      p.Process(cmdfile, maxparallel);
      Environment.Exit(p.ExitCode);
    }
  }

  class Parallel
  {
    public int ExitCode { get; private set; }

    JobQueue _jobqueue;

    public void Process(string cmdfile, int maxparallel)
    {
      _jobqueue = new JobQueue(maxparallel);
      // Collects consecutive echo texts for the next command. "echo a", "echo b", "build" gives
      // that job the message "a\nb\n". Echo lines after the last command are dropped.
      string pendingEcho = "";
      using (StreamReader reader = new StreamReader(cmdfile, System.Text.Encoding.Default))
      {
        while(!reader.EndOfStream)
        {
          string cmdline = reader.ReadLine();
          if (cmdline.Trim().Length == 0)
            continue;
          // Matches only lowercase "echo " at the very start of the untrimmed line.
          if (cmdline.StartsWith("echo "))
          {
            pendingEcho += cmdline.Substring(5).Trim() + "\n";
            continue;
          }
          else
          {
            _jobqueue.AddJob(new Job(cmdline, pendingEcho));
            pendingEcho = "";
          }
        }
      }

      // Must come after every AddJob call, since workers block until Schedule signals them.
      _jobqueue.Schedule();

      // wait until we finished
      do { } while (!_jobqueue.WaitFinished(30 * 1000));
      ExitCode = _jobqueue.ExitCode;
      _jobqueue.Close();
    }
  }

  class JobQueue
  {
    /// <summary>
    /// Counts the jobs added; Schedule copies it into _remaining, which workers count down.
    /// </summary>
    int _jobcount;
    int _remaining;
    List<Job> _pending = new List<Job>();
    Queue _jobqueue = new Queue();
    List<Thread> _threads = new List<Thread>();
    /// <summary>
    /// Set once by Schedule and never reset, so every worker passes it.
    /// </summary>
    ManualResetEvent _queuedEvent = new ManualResetEvent(false);
    ManualResetEvent _finishedEvent = new ManualResetEvent(false);

    public int ExitCode { get; private set; }

    public JobQueue(int threads)
    {
      ExitCode = 0;
      threads = threads == 0 ? 1 : threads;
      for (int i = 0; i < threads; i++)
      {
        Thread thread = new Thread(WorkerThread);
        _threads.Add(thread);
        thread.Start();
      }
    }

    public void Close()
    {
      foreach (Thread thread in _threads)
        thread.Abort();
      _threads.Clear();
    }

    public void WorkerThread()
    {
      // Blocks until Schedule has filled the queue.
      _queuedEvent.WaitOne();
      try
      {
        while (!_finishedEvent.WaitOne(0))
        {
          Job job = null;
          // Dequeue on an empty Queue throws InvalidOperationException, which the catch below
          // turns into the worker's normal exit.
          lock (_jobqueue.SyncRoot)
            job = (Job)_jobqueue.Dequeue();

          if (job != null)
          {
            job.Run();

            // Any nonzero code, including -1 when the process could not start, stops all workers
            // from taking new jobs. Jobs already running still finish.
            if (job.ExitCode != 0)
            {
              ExitCode = job.ExitCode;
              _finishedEvent.Set();
            }

            // With 3 jobs, _remaining goes 3→2→1→0, and only the last finishing worker signals
            // completion.
            if (Interlocked.Decrement(ref _remaining) == 0)
              _finishedEvent.Set();
          }
        }
      }
      catch (InvalidOperationException)
      {
        return;
      }
    }

    public void AddJob(Job job)
    {
      _jobcount++;
      _pending.Add(job);
    }

    public void Schedule()
    {
      _remaining = _jobcount;
      lock (_jobqueue.SyncRoot)
      {
        foreach (Job job in _pending)
          _jobqueue.Enqueue(job);
      }
      // An empty command file yields no jobs, so completion is signalled at once.
      if (_remaining == 0)
        _finishedEvent.Set();
      _queuedEvent.Set();
      _pending.Clear();
    }

    public bool WaitFinished(int timeout)
    {
      return _finishedEvent.WaitOne(timeout);
    }
  }

  class Job
  {
    /// <summary>
    /// Ids are handed out from 0 in construction order, which happens on the main thread.
    /// </summary>
    static int s_nextid = 0;

    string _cmdline = "";
    string _message = "";
    int _exit = -1;

    public int id { get; set;}

    public Job(string cmdline, string message = "")
    {
      id = s_nextid++;
      _cmdline = cmdline;
      _message = message;
    }

    public bool Run()
    {
      bool process_started = false;
      _exit = -1;
      // The echo text is printed before the process starts, so it appears as a header for that
      // command.
      if (!string.IsNullOrWhiteSpace(_message))
        Console.Write(_message);

      try
      {
        string outargs = "";
        string exename = SplitCommandLine(_cmdline, out outargs);

        using (Process process = new Process())
        {
          process.StartInfo.UseShellExecute = false;
          // With UseShellExecute false, the file is launched directly, without a shell.
          // Surrounding quotes are stripped from it.
          process.StartInfo.FileName = exename.Trim('"');
          process.StartInfo.Arguments = outargs;

          if (process.Start())
          {
            process_started = true;
            process.WaitForExit();
            _exit = process.ExitCode;
          }
        }
      }
      catch (Exception)
      {
        // Start failures surface as exit code -1, which the queue treats as a failed command.
        _exit = -1;
      }

      return process_started;
    }

    string SplitCommandLine(string cmdline, out string outargs)
    {
      string exename = cmdline.Trim();
      string args = "";
      if (exename.StartsWith("\""))
      {
        // The file name ends at its closing quote. For the line "\"a b.exe\" -q", the file name
        // is "\"a b.exe\"" and the arguments are "-q".
        int index = exename.IndexOf('"', 1);
        if (index != -1)
        {
          args = exename.Substring(index + 1).Trim();
          exename = exename.Substring(0, index + 1).Trim();
        }
        else
        {
          // With no closing quote, the whole line becomes the file name and a quote is appended.
          // Run's Trim('"') removes the quotes again.
          exename += "\"";
        }
      }
      else
      {
        // An unquoted name ends at the first space: "ping -n 1 host" gives "ping" and "-n 1 host".
        int index = exename.IndexOf(' ');
        if (index != -1)
        {
          args = exename.Substring(index + 1).Trim();
          exename = exename.Substring(0, index).Trim();
        }
      }

      outargs = args;
      return exename;
    }

    public int ExitCode { get { return _exit; } }

    public void Abort()
    {
    }
  }
}
