using System.IO;
using System.Linq;
using System.Windows.Forms;
using DeviceStandIn;
using SynapticEffect.Forms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class DeviceDetailsTests
    {
        // Edits a detail row in place as a user does: the edit box, a new value, Enter.
        static void Edit(TreeListView details, TreeListNode row, string value)
        {
            row.BeginEdit();
            // SingleOrDefault throws if more than one box is visible; with none, the value is not
            // typed and EndEdit commits the text as it is.
            TextBox box = details.Controls.OfType<TextBox>().SingleOrDefault(b => b.Visible);
            if (box != null)
                box.Text = value;
            // Passing false to EndEdit commits the edit instead of cancelling it.
            row.EndEdit(false);
        }

        [Fact]
        public void EditedNameGroupAndCommentsGoToTheDocumentListAndTheNameIntoTheDevice()
        {
            var standIn = new StandIn();
            StandInDevice unit = standIn.Add("127.0.0.90", "X5", "02-00-00-00-00-90", name: "Before");
            standIn.Start();
            string list = Path.GetTempFileName();
            Ui.Start();
            Ui.Settings("DocumentList=" + list + "\n");
            var form = new Form1();
            try
            {
                form.Show();
                DeviceTreeNode node = Ui.SelectDevice(form, "Before");
                TreeListView details = Ui.Field<TreeListView>(form, "listViewDetails");
                TreeListNode[] rows = null;
                // The details fill in after the device is selected, so the rows are re-read until
                // one tagged Group appears; rows keeps the last snapshot.
                Assert.True(Ui.Until(() => (rows = details.Nodes.Cast<TreeListNode>().ToArray()).Any(n => "Group".Equals(n.Tag))));
                Ui.Settle(form);

                Edit(details, rows.Single(n => "Group".Equals(n.Tag)), "Lab 7");
                Edit(details, rows.Single(n => "Comments".Equals(n.Tag)), "rack 3");
                Edit(details, rows.Single(n => "Name".Equals(n.Tag)), "After");
                // The line holds the hardware address, name, group and comments, in that order.
                Assert.Equal(new[] { "\"02-00-00-00-00-90\",\"After\",\"Lab 7\",\"rack 3\"" }, File.ReadAllLines(list));
                Assert.Equal("After", unit.Name);
                Assert.Equal("rack 3", rows.Single(n => "Comments".Equals(n.Tag)).SubItems[0].Text);

                // A row that shows no field of the list stays as it was.
                TreeListNode id = rows.Single(n => n.SubItems.Count > 0 && n.SubItems[0].Text == "X5");
                Edit(details, id, "Z9");
                Assert.Equal("X5", id.SubItems[0].Text);
                Assert.Equal("X5", node.Device.FirmwareType.ID);
            }
            finally
            {
                Ui.Settle(form);
                form.Close();
                standIn.Stop();
                // The temporary document list is deleted after the form is closed.
                File.Delete(list);
            }
        }
    }
}
