using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Design;

// Plays the host (the IDE's part): a form whose spread is sited in a design surface, so design
// mode is on, opens the designer on that spread and, when the designer closes, prints each sheet.
static class Program
{
    [STAThread]
    static void Main()
    {
        var spread = new FpSpread(LegacyBehaviors.None) { Name = "fpSpread1", Dock = DockStyle.Fill };
        spread.Sheets.Count = 2;
        spread.Sheets[0].Cells[0, 0].Value = "Hello";
        spread.Sheets[0].Cells[1, 1].Value = 42;
        spread.Sheets[1].Cells[0, 2].Value = "World";
        using (var surface = new DesignSurface(typeof(Form)))
        using (var host = new Form { Text = "Host", Width = 480, Height = 320 })
        {
            ((IDesignerHost)surface.GetService(typeof(IDesignerHost))).Container.Add(spread, spread.Name);
            host.Controls.Add(spread);
            host.Shown += (s, e) =>
            {
                using (Form designer = Designer.SpreadDesigner(spread))
                    designer.ShowDialog(host);
                foreach (SheetView sheet in spread.Sheets)
                {
                    Console.WriteLine(sheet.SheetName);
                    for (int r = 0; r < sheet.RowCount; r++)
                        for (int c = 0; c < sheet.ColumnCount; c++)
                            if (sheet.Cells[r, c].Value != null)
                                Console.WriteLine("  R{0}C{1} = {2}", r + 1, c + 1, sheet.Cells[r, c].Value);
                }
                host.Close();
            };
            Application.Run(host);
        }
    }
}
