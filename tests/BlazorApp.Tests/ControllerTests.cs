/*
 * Calls the controllers directly against the in-process API and checks one ParameterHelper
 * setting. These tests share rows with the page tests in the same "api" collection; the assembly
 * turns off parallel runs, so changes such as the Schulhaus 2 phone number stay in place for later
 * tests.
 */
using System;
using System.IO;
using System.Linq;
using BlazorApp.Controller;
using BlazorApp.Helper;
using BWPMModels;
using Xunit;

namespace BlazorApp.Tests
{
  [Collection("api")]
  public class ControllerTests
  {
    [Fact]
    public void GetAllDataReadsEveryResource()
    {
      Assert.Contains(BerufController.GetAllData(), b => b.ID == 1 && b.bezeichnung == "Informatiker/in EFZ");
      Assert.Contains(SchulhausController.GetAllData(), s => s.ID == 1 && s.ort == "Zürich");
      Assert.Contains(UserController.GetAllData(), u => u.ID == 1 && u.usertype == 0);
    }

    [Fact]
    public void InsertDataReturnsTheIdOfTheNewestRowOfItsMutierer()
    {
      // Both rows share a mutierer and their erstellt_am values are one minute apart.
      var older = new Beruf { bezeichnung = "older", mutierer = "insert-test", erstellt_am = DateTime.Now.AddMinutes(-1) };
      var newer = new Beruf { bezeichnung = "newer", mutierer = "insert-test", erstellt_am = DateTime.Now };
      var olderId = BerufController.InsertData(older);
      var newerId = BerufController.InsertData(newer);

      Assert.NotEqual(olderId, newerId);
      Assert.Equal("newer", BerufController.GetAllData().Single(b => b.ID == newerId).bezeichnung);
      // GetLast, given the older row, still yields the newer row's ID, so it picks the latest row
      // of that mutierer.
      Assert.Equal(newerId, BerufController.GetLast(older).Single().ID);
    }

    [Fact]
    public void ReadingSettingsLeavesNoFileWatcherBehind()
    {
      // Counts this process's inotify descriptors under /proc/self/fd, which exists on Linux only.
      int Watchers() => new DirectoryInfo("/proc/self/fd").GetFileSystemInfos().Count(fd => fd.LinkTarget == "anon_inode:inotify");
      var before = Watchers();

      // Five reads make a watcher left behind by each read show up as a count difference.
      for (int i = 0; i < 5; i++)
      {
        Assert.Equal("http://localhost:5001/api/", new ParameterHelper().GetParameter("API"));
      }

      Assert.Equal(before, Watchers());
    }

    [Fact]
    public void SavedataReplacesTheRowWithThatId()
    {
      var schulhaus = SchulhausController.GetAllData().Single(s => s.ID == 2);
      schulhaus.telefon = "052 999 99 99";
      SchulhausController.savedata(schulhaus);

      Assert.Equal("052 999 99 99", SchulhausController.GetAllData().Single(s => s.ID == 2).telefon);
    }
  }
}
