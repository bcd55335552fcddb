/*
 * Runs a SQL script against a SQL Server database from a small window. The constructor takes a
 * connection string and the script text. On each button click, ParseSqlText splits the script into
 * batches and TGlobal.DB executes them. Success sets DialogResult.OK and closes the form, while an
 * empty batch list or a reported error shows a message box and leaves it open.
 */
using DataAccess;
using DataAccess.DBHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DBInitLib
{
    public class InitData : Form
    {
        private string ConnectText;
        private string SQLS;

        private IContainer components;
        private Button btnInit;
        private TextBox textBox2;

        /// <summary>
        /// Both strings must be non-empty, or an ArgumentException is thrown after the controls are
        /// built. isUpdateDB only changes the button and notice text.
        /// </summary>
        public InitData(string _ConnectText,string _SQLS, bool isUpdateDB = false)
        {
            ConnectText = "";
            SQLS = "";
            InitializeComponent();

            if (string.IsNullOrEmpty(_ConnectText) || string.IsNullOrEmpty(_SQLS))
            {
                throw new ArgumentException("参数错误!");
            }
            this.ConnectText = _ConnectText;
            this.SQLS = _SQLS;

            if (isUpdateDB)
            {
                this.btnInit.Text = "更新DB";
                this.textBox2.Text = "谨慎选择!";
            }
        }

        private void btnInit_Click(object sender, EventArgs e)
        {
            var SQLsArray = ParseSqlText(SQLS);
            if (SQLsArray.Count < 1)
            {
                MessageBox.Show("没有脚本需要执行!", "警告!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The database is set from this form's connection string on every click, just before
            // the batches run.
            TGlobal.SetDB(DataBaseType.SqlServer, ConnectText);
            string errInfo = string.Empty;
            TGlobal.DB.executeSQLS(SQLsArray.ToArray(), null, ref errInfo);
            // Any non-empty errInfo counts as failure, and the form stays open so the click can be
            // retried.
            if (errInfo != string.Empty)
            {
                MessageBox.Show(errInfo, "警告!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Splits on "--BeginSQL" and collects text until a piece that trims to exactly "EndSQL".
        /// For example, "--BeginSQL a --BeginSQL b --BeginSQL EndSQL" yields one batch
        /// "a\r\nb\r\n". Text after the last EndSQL piece is not returned.
        /// </summary>
        public List<string> ParseSqlText(string sqls)
        {
            List<string> sqlList = new List<string>();

            string[] pieces = sqls.Split(new string[] { "--BeginSQL" }, StringSplitOptions.RemoveEmptyEntries);
            string sqlStr = string.Empty;
            for (int i = 0; i < pieces.Length; i++)
            {
                string sqlItem = pieces[i].Trim();
                if (sqlItem == "")
                {
                    continue;
                }
                else if (sqlItem != "EndSQL")
                {
                    sqlStr += sqlItem;
                    sqlStr += "\r\n";
                }
                else
                {
                    sqlList.Add(sqlStr);
                    sqlStr = string.Empty;
                }
            }

            return sqlList;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnInit = new Button();
            this.textBox2 = new TextBox();
            this.SuspendLayout();
            // 
            // btnInit
            // 
            this.btnInit.Location = new Point(392, 237);
            this.btnInit.Name = "btnInit";
            this.btnInit.Size = new Size(131, 54);
            this.btnInit.TabIndex = 0;
            this.btnInit.Text = "初始化";
            this.btnInit.UseVisualStyleBackColor = true;
            this.btnInit.Click += new EventHandler(this.btnInit_Click);
            // 
            // textBox2
            // 
            this.textBox2.BackColor = SystemColors.Control;
            this.textBox2.BorderStyle = BorderStyle.None;
            this.textBox2.Location = new Point(47, 63);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            this.textBox2.ShortcutsEnabled = false;
            this.textBox2.Size = new Size(457, 98);
            this.textBox2.TabIndex = 4;
            this.textBox2.Text = "初始化数据库将执行全部脚本, 请谨慎操作!";
            // 
            // InitData
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(561, 327);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.btnInit);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InitData";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "初始化数据库";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
