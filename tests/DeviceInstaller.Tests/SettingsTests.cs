using System.Collections;
using System.Linq;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void WhatTheWindowChoseIsKeptWhenItClosesForTheNextStart()
        {
            Ui.Start();
            Ui.Settings();
            var form = new Form1();
            form.Show();
            Ui.Settle(form);
            // The settings hold no adapter; the window picks the only one and keeps it on closing.
            string adapter = (string)Ui.Field<ArrayList>(form, "m_NetworkIfaceList")[0];
            form.Close();
            var next = new Form1();
            Assert.Equal(new[] { adapter }, Ui.Field<ArrayList>(next, "m_NetworkIfaceList").Cast<string>());
            // Shown and closed, so its task manager's thread ends.
            next.Show();
            Ui.Settle(next);
            next.Close();
        }
    }
}
