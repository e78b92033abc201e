/*
 * The error dialog of KSMessageBox's exception overloads. It shows Message above the full text of
 * the exception Except, and a mailto link that opens a letter to EmailTo with both in its body;
 * the link is hidden while no address is set. OK closes it with DialogResult.OK.
 */
namespace Allabex.DwhCore.MessageBox {
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    internal class KSExMessageBoxForm : Form {
        private readonly Label messlabel;
        private readonly TextBox detailsBox;
        private readonly LinkLabel mailLink;

        /// <summary>
        /// Сообщение над описанием ошибки
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Показываемое исключение
        /// </summary>
        public Exception Except { get; set; }

        /// <summary>
        /// Адрес, на который предлагается отправить письмо с ошибкой
        /// </summary>
        public string EmailTo { get; set; }

        public KSExMessageBoxForm() {
            Message = "В приложении произошла ошибка.";
            Text = Application.ProductName;
            Icon = SystemIcons.Error;
            ClientSize = new Size(560, 320);
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;

            messlabel = new Label { Dock = DockStyle.Top, Height = 48, Padding = new Padding(8) };
            detailsBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            mailLink = new LinkLabel { Dock = DockStyle.Fill, Text = "Отправить сообщение об ошибке разработчику", TextAlign = ContentAlignment.MiddleLeft };
            mailLink.LinkClicked += mailLink_LinkClicked;
            var btn_OK = new Button { Dock = DockStyle.Right, Text = "OK", DialogResult = DialogResult.OK };
            var panel = new Panel { Dock = DockStyle.Bottom, Height = 32, Padding = new Padding(4) };
            panel.Controls.Add(mailLink);
            panel.Controls.Add(btn_OK);

            // Docking goes from the last added control, so the fill box takes what Top and Bottom leave.
            Controls.Add(detailsBox);
            Controls.Add(messlabel);
            Controls.Add(panel);
            AcceptButton = btn_OK;
            CancelButton = btn_OK;
            Load += KSExMessageBoxForm_Load;
        }

        private void KSExMessageBoxForm_Load(object sender, EventArgs e) {
            messlabel.Text = Message;
            detailsBox.Text = Except == null ? string.Empty : Except.ToString();
            mailLink.Visible = !string.IsNullOrEmpty(EmailTo);
        }

        private void mailLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Process.Start(string.Format("mailto:{0}?subject={1}&body={2}", EmailTo,
                Uri.EscapeDataString(Text), Uri.EscapeDataString(Message + Environment.NewLine + Environment.NewLine + detailsBox.Text)));
        }
    }
}
