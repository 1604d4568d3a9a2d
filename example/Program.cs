using System;
using System.Drawing;
using System.Windows.Forms;
using ValreRio.Lib;

namespace ValreRio.Example
{
    /// <summary>
    /// A window that shows one WebCamera view; the number box picks the view (Cmd 0-15), and the
    /// first argument, when given, is the view it starts on.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            WebCamera camera = new WebCamera();
            if (args.Length > 0) camera.Cmd = int.Parse(args[0]);

            Form window = new Form { Text = "WebCamera", ClientSize = new Size(660, 540) };
            PictureBox frame = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
            PictureBox scale = new PictureBox { Dock = DockStyle.Bottom, Height = 20, SizeMode = PictureBoxSizeMode.StretchImage };
            NumericUpDown view = new NumericUpDown { Dock = DockStyle.Top, Minimum = 0, Maximum = 15, Value = camera.Cmd };
            view.ValueChanged += (s, e) => camera.Cmd = (int)view.Value;
            window.Controls.Add(frame);
            window.Controls.Add(scale);
            window.Controls.Add(view);

            window.Load += (s, e) =>
            {
                // The matching window is the centre half of the frame.
                if (!camera.Initialize(640, 480, 30, frame, scale, 10, 5, new Rectangle(160, 120, 320, 240)))
                {
                    MessageBox.Show("The camera could not be opened.");
                    window.Close();
                }
            };
            // The worker threads are not background threads: without Dispose the process never ends.
            window.FormClosing += (s, e) => camera.Dispose();
            Application.Run(window);
        }
    }
}
