/*
 * Shows an error with a title, a message in the upper box and details in the lower box, which the
 * details button reveals or hides by resizing the form. The form opens at the short height, so the
 * details box sits mostly below the visible area. The button's own caption records which state the
 * form is in.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Lormerio.Platforms {
    public class FormError : System.Windows.Forms.Form {
        /// <summary>
        /// Outer form heights for the collapsed and expanded states; 448 is about the designer's
        /// 414-pixel client height plus the window frame.
        /// </summary>
        static int SmallHeight = 205;
        static int LargeHeight = 448;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RichTextBox rtbTop;
        private System.Windows.Forms.Button btnDetails;
        private System.Windows.Forms.RichTextBox rtbBottom;
        private System.Windows.Forms.Button btnDone;

        public FormError(string title, string message, string details) {
            InitializeComponent();
            // Must follow InitializeComponent, which sets the full ClientSize; this shrinks the
            // form to its collapsed height.
            this.Height = SmallHeight;
            this.Text = title;
            this.rtbTop.Text = message;
            this.rtbBottom.Text = details;
        }

        private void btnDetails_Click(object sender, EventArgs e) {
            // If the designer caption stops matching this literal exactly, the first click takes
            // the else branch and collapses instead of expanding.
            if ( this.btnDetails.Text == "Show Details >>" ) {
                this.btnDetails.Text = "Hide Details <<";
                this.Height = FormError.LargeHeight;
            } else {
                this.btnDetails.Text = "Show Details >>";
                this.Height = FormError.SmallHeight;
            }
        }

        private void btnDone_Click(object sender, EventArgs e) {
            System.Console.WriteLine("btnDone_Click: 1");
            System.Console.WriteLine("btnDone_Click: 2");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.rtbTop = new System.Windows.Forms.RichTextBox();
            this.btnDetails = new System.Windows.Forms.Button();
            this.rtbBottom = new System.Windows.Forms.RichTextBox();
            this.btnDone = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // rtbTop
            // 
            this.rtbTop.Location = new System.Drawing.Point(12, 12);
            this.rtbTop.Name = "rtbTop";
            this.rtbTop.Size = new System.Drawing.Size(473, 125);
            this.rtbTop.TabIndex = 0;
            this.rtbTop.Text = "";
            // 
            // btnDetails
            // 
            this.btnDetails.Location = new System.Drawing.Point(93, 143);
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.Size = new System.Drawing.Size(98, 23);
            this.btnDetails.TabIndex = 1;
            this.btnDetails.Text = "Show Details >>";
            this.btnDetails.UseVisualStyleBackColor = true;
            this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
            // 
            // rtbBottom
            // 
            this.rtbBottom.Location = new System.Drawing.Point(12, 172);
            this.rtbBottom.Name = "rtbBottom";
            this.rtbBottom.Size = new System.Drawing.Size(473, 230);
            this.rtbBottom.TabIndex = 2;
            this.rtbBottom.Text = "";
            // 
            // btnDone
            // 
            this.btnDone.Location = new System.Drawing.Point(12, 143);
            this.btnDone.Name = "btnDone";
            this.btnDone.Size = new System.Drawing.Size(75, 23);
            this.btnDone.TabIndex = 3;
            this.btnDone.Text = "Done";
            this.btnDone.UseVisualStyleBackColor = true;
            this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
            // 
            // FormError
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnDone;
            this.ClientSize = new System.Drawing.Size(497, 414);
            this.Controls.Add(this.btnDone);
            this.Controls.Add(this.rtbBottom);
            this.Controls.Add(this.btnDetails);
            this.Controls.Add(this.rtbTop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FormError";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FormError";
            this.TopMost = true;
            this.ResumeLayout(false);

        }
        #endregion
    }
}
