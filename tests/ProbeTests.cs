using System.Windows.Forms;
using Xunit;
namespace Tests
{
    public class ProbeTests
    {
        [Fact]
        public void FormStarts()
        {
            Ui.Run(delegate
            {
                var f = new GReader.Form1();
                f.Show();
                Ui.Pump(500);
                var title = Ui.Field<brariZa.mcTitleBar>(f, "mcTitleBar1");
                var list = Ui.Field<brariZa.mcListPanel>(f, "smoothListView1");
                System.Console.WriteLine("title=" + title.Title + " items=" + list.Items.Count + " path=" + Ui.ProgramPath);
                f.Close();
            });
        }
    }
}
