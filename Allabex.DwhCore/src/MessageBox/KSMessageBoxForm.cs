/*
 * Lays out and shows one modal message dialog. The caller sets the public fields message, msgIcon
 * and buttons and then shows the form. Everything else happens in the Load handler: it wraps long
 * lines, places the icon and the label, calls SetButtons to choose and place the buttons, sizes a
 * separator line and the form around them, and finally calls SetIcon, which also plays the
 * matching system sound. The result is the DialogResult of the clicked button, taken from each
 * button's DialogResult property.
 */
namespace Allabex.DwhCore.MessageBox {
    using System;
    using System.Media;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Text;

    internal class KSMessageBoxForm : System.Windows.Forms.Form {
        /// <summary>
        /// A count of characters, not pixels; Load cuts any line longer than this into pieces of
        /// this length.
        /// </summary>
        private const int MaxStringWidth = 180;
        /// <summary>
        /// msgIcon, buttons and message must be set before the form loads. Load reads
        /// message.Length, so a null message throws there.
        /// </summary>
        public MessageBoxIcon msgIcon;
        public MessageBoxButtons buttons;
        public string message;

        private System.ComponentModel.IContainer components;
        private Panel panel2;
        private Button btn_Cancel;
        private Button btn_No;
        private Button btn_Yes;
        private Button btn_Ignore;
        private Button btn_Retry;
        private Button btn_Abort;
        private Button btn_OK;
        private PictureBox pictureBox1;
        private Label messlabel;
        private Label panel0;
        /// <summary>
        /// Button slots inside panel2, 82 pixels apart; SetButtons fills them from left to right
        /// with the visible buttons.
        /// </summary>
        private readonly System.Drawing.Point pos1 = new Point(5, 0);
        private readonly System.Drawing.Point pos2 = new Point(87, 0);
        private readonly System.Drawing.Point pos3 = new Point(169, 0);

        /// <summary>
        /// Вызов окна с собщением
        /// </summary>
        public KSMessageBoxForm() {
            InitializeComponent();
            // The designer gives these controls single borders; they are removed here so they do
            // not show at run time.
            messlabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            panel2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
        }

        /// <summary>
        /// Заголовок окна
        /// </summary>
        public string Caption {
            get {
                return Text;
            }
            set {
                Text = value;
            }
        }

        /// <summary>
        /// Установить кнопки в зависимости от настроек
        /// </summary>
        public void SetButtons() {
            // Every button is first parked in the first slot and hidden, so calling this again
            // with another set leaves none of the earlier buttons visible.
            btn_Abort.Location = pos1;
            btn_Cancel.Location = pos1;
            btn_Ignore.Location = pos1;
            btn_Retry.Location = pos1;
            btn_Yes.Location = pos1;
            btn_No.Location = pos1;
            btn_OK.Location = pos1;

            btn_Abort.Visible = false;
            btn_Cancel.Visible = false;
            btn_Ignore.Visible = false;
            btn_Retry.Visible = false;
            btn_Yes.Visible = false;
            btn_No.Visible = false;
            btn_OK.Visible = false;

            switch (buttons) {
                case MessageBoxButtons.AbortRetryIgnore:
                    btn_Abort.Visible = true;
                    btn_Abort.Location = pos1;

                    btn_Retry.Visible = true;
                    btn_Retry.Location = pos2;

                    btn_Ignore.Visible = true;
                    btn_Ignore.Location = pos3;
                    break;
                case MessageBoxButtons.RetryCancel:
                    btn_Retry.Visible = true;
                    btn_Retry.Location = pos1;

                    btn_Cancel.Visible = true;
                    btn_Cancel.Location = pos2;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    btn_Yes.Visible = true;
                    btn_Yes.Location = pos1;

                    btn_No.Visible = true;
                    btn_No.Location = pos2;

                    btn_Cancel.Visible = true;
                    btn_Cancel.Location = pos3;
                    break;
                case MessageBoxButtons.OKCancel:
                    btn_OK.Visible = true;
                    btn_OK.Location = pos1;

                    btn_Cancel.Visible = true;
                    btn_Cancel.Location = pos2;
                    break;
                case MessageBoxButtons.YesNo:
                    btn_Yes.Visible = true;
                    btn_Yes.Location = pos1;

                    btn_No.Visible = true;
                    btn_No.Location = pos2;
                    break;
                // Covers OK and any value not listed above, so at least one button always shows.
                default:
                    btn_OK.Visible = true;
                    btn_OK.Location = pos1;
                    break;
            }
        }

        /// <summary>
        /// Установить иконку и стандартный звук
        /// </summary>
        public void SetIcon() {
            // Cleared first so None or an unlisted value shows no picture and only beeps.
            // Asterisk, Hand/Stop and Exclamation share values with Information, Error and
            // Warning, so they land in those cases.
            pictureBox1.Image = null;
            switch (msgIcon) {
                case MessageBoxIcon.Error:// 16;
                    pictureBox1.Image = SystemIcons.Error.ToBitmap();
                    SystemSounds.Hand.Play();
                    break;
                case MessageBoxIcon.Information:// = 64;
                    pictureBox1.Image = SystemIcons.Information.ToBitmap();
                    SystemSounds.Asterisk.Play();
                    break;
                case MessageBoxIcon.Question:// 32
                    pictureBox1.Image = SystemIcons.Question.ToBitmap();
                    SystemSounds.Question.Play();
                    break;
                case MessageBoxIcon.Warning://48
                    pictureBox1.Image = SystemIcons.Warning.ToBitmap();
                    SystemSounds.Exclamation.Play();
                    break;
                default:
                    SystemSounds.Beep.Play();
                    break;
            }

        }

        /// <summary>
        /// Подкорректировать ширину строки
        /// </summary>
        private void KSMessageBox_Load(object sender, EventArgs e) {
            pictureBox1.Location = new Point(5, 5);
            messlabel.AutoSize = true;
            messlabel.Location = new Point(5, 5);
            //: cоздадим линиюю отделяющую кнопки
            panel0.Width = 0;
            panel0.Left = 3;

            //Глобальные переносы строк
            if (message.Length > MaxStringWidth) {
                var wrappedText = new StringBuilder();
                // A CRLF pair splits as one line break, as do a lone '\r' and a lone '\n'.
                string[] lines = message.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.None);
                foreach (string line in lines) {
                    if (line.Length > MaxStringWidth) {
                        var count = 0;
                        // A 400-character line gives pieces at 0 (180 chars), 180 (180 chars) and
                        // 360; for the last one 360+180 > 400, so only the remaining 40 characters
                        // are taken, and count becomes 540, which ends the loop.
                        do {
                            if ((count + MaxStringWidth) > line.Length) {
                                wrappedText.AppendLine(line.Substring(count, (line.Length - count)));
                            } else {
                                wrappedText.AppendLine(line.Substring(count, MaxStringWidth));
                            }
                            count += MaxStringWidth;
                        } while (count < line.Length);
                    } else {
                        wrappedText.AppendLine(line);
                    }
                }
                messlabel.Text = wrappedText.ToString();
            } else {
                messlabel.Text = message;
            }

            int panelwidth;
            // With an icon, the label starts 7 pixels right of the 32-pixel picture, and the
            // content width is 7 + 32 + label width. For example, a label 200 wide gives 239.
            if (msgIcon != MessageBoxIcon.None) {
                // задать размер иконки
                pictureBox1.Width = 32;
                pictureBox1.Height = 32;
                // ширина окна от ширины иконки
                messlabel.Left = pictureBox1.Left + pictureBox1.Width + 7;
                // и плюс ширина сообщения с учетом вертикального размера + разделитель
                panelwidth = 7 +  pictureBox1.Width + messlabel.Width;
            } else {
                // Without an icon the picture is shrunk to 0×0, so it takes no space and does not
                // count in maxheight.
                messlabel.Location = new Point(5, 5);
                // запретим отображение иконки
                pictureBox1.Width = 0;
                pictureBox1.Height = 0;
                panelwidth = messlabel.Width;
            }

            // сравняем
            if (messlabel.Height < pictureBox1.Height)
                messlabel.Top += (pictureBox1.Height - messlabel.Height)/2;
            // The taller of the icon and the text decides where the separator goes: a 15-pixel
            // label beside a 32-pixel icon is first moved down by 8, and the separator then sits
            // at 32 + 13 = 45.
            var maxheight = Math.Max(pictureBox1.Height, messlabel.Height);

            //  над панелью окна расположим линию отделения инфы от буттонов
            panel0.Top = maxheight + 7 + 6;

            // выберем кнопки
            SetButtons();

            // определим ширину поля сообения с учетом встроенной иконки, а панель кнопок по своей ширине
            panel0.Width = Math.Max(Math.Max(panelwidth, 0), Math.Max(panel2.Width, 0));
            // The separator is as wide as the wider of the content and the button panel, but never
            // less than 123; for example, a content width of 239 and a button panel of 165 give
            // 239.
            if (panel0.Width < 123)
                panel0.Width = 123;
            // Only an icon-less message is centred over the separator; for example, a 300-wide
            // separator and a 100-wide label put the label at 107.
            if ((msgIcon == MessageBoxIcon.None) && (panelwidth < panel0.Width))
                messlabel.Left = (panel0.Width - messlabel.Width)/2 + 7;

            // y панели с кнопками ширина по дизайнеру, поэтому корректируем стартовую координату
            panel2.Left = 5;
            // The button panel is centred under the separator the same way. When the panel is at
            // least as wide as the separator, it stays at the left edge at 5.
            if (panel0.Width > panel2.Width)
                panel2.Left = (panel0.Width - panel2.Width)/2 + 7;

            //: зная общий размер устрановим позицию панели кнопок
            panel2.Top = panel0.Top + panel0.Height + 8;

            //: зная ее позицию можно и размер установить
            Width = 7 + panel0.Width + 7;
            Height = panel2.Top + panel2.Height + 7;

            // SetIcon runs after the layout, so the sound plays as the finished dialog appears.
            // CenterToScreen re-centres it because its size has changed since the CenterScreen
            // start.
            SetIcon();
            CenterToScreen();
        }



        #region Windows Form Designer generated code

        /// <summary>
        /// components holds designer-created components; it is disposed only on an explicit Dispose
        /// and not when a finalizer runs.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof (KSMessageBoxForm));
            panel2 = new Panel();
            btn_OK = new Button();
            btn_Cancel = new Button();
            btn_Abort = new Button();
            btn_No = new Button();
            btn_Retry = new Button();
            btn_Yes = new Button();
            btn_Ignore = new Button();
            pictureBox1 = new PictureBox();
            messlabel = new Label();
            panel0 = new Label();
            panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (pictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // panel2
            // 
            panel2.AutoSize = true;
            panel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel2.BorderStyle = BorderStyle.FixedSingle;
            panel2.Controls.Add(btn_OK);
            panel2.Controls.Add(btn_Cancel);
            panel2.Controls.Add(btn_Abort);
            panel2.Controls.Add(btn_No);
            panel2.Controls.Add(btn_Retry);
            panel2.Controls.Add(btn_Yes);
            panel2.Controls.Add(btn_Ignore);
            panel2.Location = new Point(12, 69);
            panel2.Name = "panel2";
            panel2.Size = new Size(83, 31);
            panel2.TabIndex = 3;
            // 
            // btn_OK
            // 
            btn_OK.AutoSize = true;
            btn_OK.DialogResult = DialogResult.OK;
            btn_OK.Location = new Point(3, 3);
            btn_OK.Name = "btn_OK";
            btn_OK.Size = new Size(75, 23);
            btn_OK.TabIndex = 0;
            btn_OK.Text = "OK";
            btn_OK.UseVisualStyleBackColor = true;
            // 
            // btn_Cancel
            // 
            btn_Cancel.DialogResult = DialogResult.Cancel;
            btn_Cancel.Location = new Point(3, 3);
            btn_Cancel.Name = "btn_Cancel";
            btn_Cancel.Size = new Size(75, 23);
            btn_Cancel.TabIndex = 1;
            btn_Cancel.Text = "Отмена";
            btn_Cancel.UseVisualStyleBackColor = true;
            // 
            // btn_Abort
            // 
            btn_Abort.AutoSize = true;
            btn_Abort.DialogResult = DialogResult.Abort;
            btn_Abort.Location = new Point(1, 3);
            btn_Abort.Name = "btn_Abort";
            btn_Abort.Size = new Size(77, 23);
            btn_Abort.TabIndex = 2;
            btn_Abort.Text = "Остановить";
            btn_Abort.UseVisualStyleBackColor = true;
            // 
            // btn_No
            // 
            btn_No.AutoSize = true;
            btn_No.DialogResult = DialogResult.No;
            btn_No.Location = new Point(2, 3);
            btn_No.Name = "btn_No";
            btn_No.Size = new Size(76, 23);
            btn_No.TabIndex = 6;
            btn_No.Text = "Нет";
            btn_No.UseVisualStyleBackColor = true;
            // 
            // btn_Retry
            // 
            btn_Retry.AutoSize = true;
            btn_Retry.DialogResult = DialogResult.Retry;
            btn_Retry.Location = new Point(3, 3);
            btn_Retry.Name = "btn_Retry";
            btn_Retry.Size = new Size(75, 23);
            btn_Retry.TabIndex = 3;
            btn_Retry.Text = "Повторить";
            btn_Retry.UseVisualStyleBackColor = true;
            // 
            // btn_Yes
            // 
            btn_Yes.AutoSize = true;
            btn_Yes.DialogResult = DialogResult.Yes;
            btn_Yes.Location = new Point(2, 3);
            btn_Yes.Name = "btn_Yes";
            btn_Yes.Size = new Size(76, 23);
            btn_Yes.TabIndex = 5;
            btn_Yes.Text = "Да";
            btn_Yes.UseVisualStyleBackColor = true;
            // 
            // btn_Ignore
            // 
            btn_Ignore.AutoSize = true;
            btn_Ignore.DialogResult = DialogResult.Ignore;
            btn_Ignore.Location = new Point(2, 3);
            btn_Ignore.Name = "btn_Ignore";
            btn_Ignore.Size = new Size(76, 23);
            btn_Ignore.TabIndex = 4;
            btn_Ignore.Text = "Пропустить";
            btn_Ignore.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            pictureBox1.BorderStyle = BorderStyle.FixedSingle;
            pictureBox1.Location = new Point(12, 12);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(32, 32);
            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox1.TabIndex = 5;
            pictureBox1.TabStop = false;
            // 
            // messlabel
            // 
            messlabel.AutoSize = true;
            messlabel.BorderStyle = BorderStyle.FixedSingle;
            messlabel.Location = new Point(47, 12);
            messlabel.Name = "messlabel";
            messlabel.Size = new Size(119, 15);
            messlabel.TabIndex = 6;
            messlabel.Text = "Сообщение - Message";
            // 
            // panel0
            // 
            panel0.BorderStyle = BorderStyle.Fixed3D;
            panel0.Location = new Point(12, 56);
            panel0.MinimumSize = new Size(300, 0);
            panel0.Name = "panel0";
            panel0.Size = new Size(300, 2);
            panel0.TabIndex = 7;
            // 
            // KSMessageBoxForm
            // 
            AcceptButton = btn_OK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            CancelButton = btn_Cancel;
            ClientSize = new Size(178, 107);
            Controls.Add(panel0);
            Controls.Add(panel2);
            Controls.Add(messlabel);
            Controls.Add(pictureBox1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = ((Icon) (resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "KSMessageBoxForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Заголовок - Caption";
            Load += KSMessageBox_Load;
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (pictureBox1)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
