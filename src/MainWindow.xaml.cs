/*
 * Shows the machines stored in the CNAS database's macaddress table in a paged, filterable grid.
 * It also lets the user add a MAC address with its plant code, and saves an MD5-based activation
 * code for a chosen row. MachineAuth loads every row once into m_machines, narrows it into m_range
 * when filtering, and slices m_range into m_page. MainWindow hands m_page to the grid and rebinds
 * DataContext after each change so the page label and total refresh. A successful import discards
 * the MachineAuth and builds a fresh one, which resets both the filter and the page.
 */
using CnasSynchronousCommon;
using CnasSynchrousModel;
using CnasSynchronusClient;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;


namespace CNAS_Authorize
{
    /// <summary>
    /// MachineAuth
    /// </summary>
    /// 
    class MachineAuth
    {
        /// <summary>
        /// Every row read by Load; stays null if the database connection test fails, and every
        /// paging and filtering path checks for that.
        /// </summary>
        List<Machine> m_machines;

        /// <summary>
        /// Connection settings read from the local configuration at Load; kept for the life of this
        /// object.
        /// </summary>
        DataBaseInfo targetDataBase = new DataBaseInfo();
        /// <summary>
        /// 初始化
        /// </summary>
        public MachineAuth()
        {
            m_pageSize = 10;
            m_pageIndex = 1;
        }

        /// <summary>
        /// 加载
        /// </summary>
        public void Load()
        {
            //获取本地CNAS数据库信息
            targetDataBase = FileOperation.GetLocalCnasDB();

            // On a failed connection, Load returns before any list is built, so Page stays null
            // and the grid shows nothing.
            bool cnasConnect = CnasDataOperationFact.CnasDataOperation().TestConnect(targetDataBase);
            if (!cnasConnect)
            {
                MessageBox.Show("CNAS数据库无法正常连接...", "提示");
                return;
            }

            m_machines = new List<Machine>();

            DataTable dt=CnasDataOperationFact.CnasDataOperation().GetTableData(targetDataBase, "select * from macaddress");
            if (dt != null && dt.Rows.Count > 0)
            {
                List<string> hasGen = new List<string>();
                foreach (DataRow r in dt.Rows)
                {
                    // Each loaded row is marked as generated regardless of its contents; PLANTCODE
                    // fills FactoryName and MAC_ADDRESS fills MachineCode.
                    Machine m = new Machine(r["PLANTCODE"].ToString(), r["MAC_ADDRESS"].ToString(), r["CREATETIME"].ToString(),true);
                    this.m_machines.Add(m);
                    hasGen.Add(r["MAC_ADDRESS"].ToString());
                }
            }

            m_range = new List<Machine>();
            m_range.AddRange(m_machines);

            m_pageSize = 10;
            m_pageIndex = 1;
            // Ceiling division: 23 rows at 10 per page gives 2 + 1 = 3 pages, while 20 rows gives
            // exactly 2 and 0 rows gives 0.
            m_pageCount = m_range.Count / m_pageSize
                + (m_range.Count % m_pageSize == 0 ? 0 : 1);

            m_page = getPageData(m_pageIndex);
            
        }
        private int m_pageSize;
        
        /// <summary>
        /// 设置每页的个数
        /// </summary>
        public int PageSize
        {
            get
            {
                return m_pageSize;
            }
            // Changing the size rebuilds the filtered range and returns to page 1 instead of
            // keeping the current position.
            set
            {
                m_pageSize = value;
                updateView();
            }
        }
        private int m_pageIndex;

        private int m_pageCount;
        /// <summary>
        /// 当前页描述
        /// </summary>
        public string CurrentPage
        {
            get
            {
                // Empty when there are no rows, otherwise for example "2 / 3".
                return m_pageCount == 0 ? ""
                        : string.Format("{0} / {1}", m_pageIndex, m_pageCount);
            }
            set
            {
            }
        }
        /// <summary>
        /// 总数
        /// </summary>
        public int TotalCount
        {
            get
            {
                // Counts all loaded rows, not only those matching the current filter.
                return m_machines == null ? 0 : m_machines.Count;
            }
            set
            {
            }
        }
        private string m_filter_code;
        private string m_filter_factory;

        /// <summary>
        /// Rebuilds m_range from the full list and resets to the first page; a no-op before Load
        /// has filled m_machines.
        /// </summary>
        private void updateView()
        {
            if (m_machines == null)
                return;

            List<Machine> range = new List<Machine>();
            if (!string.IsNullOrEmpty(m_filter_code)
                || !string.IsNullOrEmpty(m_filter_factory))
            {
                foreach (Machine item in m_machines)
                {
                    bool matched = true;
                    if (!string.IsNullOrEmpty(m_filter_code))
                    {
                        // Case-sensitive substring test using the current culture; with both
                        // filters set a row must contain both texts to be kept.
                        if (item.MachineCode.IndexOf(m_filter_code) == -1)
                        {
                            matched = false;
                        }
                    }
                    if (!string.IsNullOrEmpty(m_filter_factory))
                    {
                        if (item.FactoryName.IndexOf(m_filter_factory) == -1)
                        {
                            matched = false;
                        }
                    }
                    if (matched)
                    {
                        range.Add(item);
                    }
                }
            }
            else
            {
                range.AddRange(m_machines);
            }

            m_range = range;

            m_pageIndex = 1;
            m_pageCount = m_range.Count / m_pageSize
                + (m_range.Count % m_pageSize == 0 ? 0 : 1);

            m_page = getPageData(m_pageIndex);
        }
        /// <summary>
        /// Empty strings turn a filter off; MainWindow trims the text box values before passing
        /// them.
        /// </summary>
        public void ChangeFilter(string code,string factory)
        {
            m_filter_code = code;
            m_filter_factory = factory;
            updateView();
        }

        /// <summary>
        /// Rows that pass the current filter, in load order; paging indexes into this list.
        /// </summary>
        private List<Machine> m_range;
        /// <summary>
        /// Rows shown now; the grid binds to this list object, so each page change replaces it and
        /// the caller must reassign ItemsSource.
        /// </summary>
        private List<Machine> m_page;
        public List<Machine> Page
        {
            get
            {
                return m_page;
            }
        }
        private List<Machine> getPageData(int pageIndex)
        {
            // Page 3 at size 10 starts at index 20; with 23 rows the loop adds indexes 20 to 22
            // and stops at the end of the range.
            int first = (pageIndex - 1) * m_pageSize;

            List<Machine> page = new List<Machine>(m_pageSize);
            for (int i = 0; i < m_pageSize && first < m_range.Count; i++)
            {
                page.Add(m_range[first]);
                first++;
            }
            return page;
        }
        /// <summary>
        /// 下一页
        /// </summary>
        public List<Machine> NextPage(out bool ok)
        {
            // Number of rows covered up to and including the current page: on page 2 of 23 rows
            // this is 20, which is below 23, so page 3 follows; on page 3 it is 30, so ok is
            // false.
            int last = m_pageIndex * m_pageSize;
            if (m_range == null || last >= m_range.Count)
            {
                ok = false;
                return null;
            }
            m_pageIndex++;
            m_page = getPageData(m_pageIndex);
            ok = true;
            return m_page;
        }
        /// <summary>
        /// 上一页
        /// </summary>
        public List<Machine> PrevPage(out bool ok)
        {
            // The page index is checked before the range, so on page 1 ok is false whether or not
            // data was loaded.
            if (m_pageIndex == 1
                || m_range == null)
            {
                ok = false;
                return null;
            }
            m_pageIndex--;
            m_page = getPageData(m_pageIndex);
            ok = true;
            return m_page;
        }
    }
    /// <summary>
    /// One grid row; IsGenerated is set true when loaded from the database and again after an
    /// activation code is saved.
    /// </summary>
    public class Machine
    {
        public string FactoryName { get; set; }
        public string MachineCode { get; set; }
        public string ImportTime { get; set; }
        public bool IsGenerated { get; set; }
        public Machine(string name, string code, string time,bool isGen)
        {
            FactoryName = name;
            MachineCode = code;
            ImportTime = time;
            IsGenerated = isGen;
        }
    }
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        MachineAuth m_machineAuth;
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            m_machineAuth = new MachineAuth();
            m_machineAuth.Load();
            // Page is read after Load, so a failed connection leaves the grid source null.
            dataGrid.ItemsSource = m_machineAuth.Page;
            this.DataContext = m_machineAuth;
        }
        /// <summary>
        /// 窗口调整事件
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Below 500 pixels the last layout is kept.
            if (this.Width < 500)
                return;

            dataGrid.Width = this.Width - 48;
            dataGrid.Height = centerPanel.Height;

            // Column 0 takes the width left after a 60-pixel margin and the other columns: at 800
            // wide with columns of 150 and 100 it becomes 490; it is left unchanged if nothing
            // remains.
            double w = this.Width - 60;
            for (int i = 1; i < dataGrid.Columns.Count; i++)
            {
                w -= dataGrid.Columns[i].Width.Value;
            }
            if (w > 0)
                dataGrid.Columns[0].Width = w;

            edtMachine.Width = this.Width - lbMachine.Width - btnQuery.Width - 48;
            edtFactory.Width = edtMachine.Width;

        }

        /// <summary>
        /// MachineAuth raises no change notifications, so clearing and resetting DataContext is
        /// what makes CurrentPage and TotalCount bindings read their new values.
        /// </summary>
        private void refreshBind()
        {
            this.DataContext = null;
            this.DataContext = m_machineAuth;
        }
        /// <summary>
        /// 上一页
        /// </summary>
        private void PrevPage_Click(object sender, RoutedEventArgs e)
        {
            bool ok;
            var data = m_machineAuth.PrevPage(out ok);
            if (ok)
            {
                dataGrid.ItemsSource = data;
                refreshBind();
            }
        }
        /// <summary>
        /// 下一页
        /// </summary>
        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            bool ok;
            var data = m_machineAuth.NextPage(out ok);
            if (ok)
            {
                dataGrid.ItemsSource = data;
                refreshBind();
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        private void Query_Click(object sender, RoutedEventArgs e)
        {
            // Filtering returns to page 1, so the grid is pointed at the new first page.
            m_machineAuth.ChangeFilter(edtMachine.Text.Trim(), edtFactory.Text.Trim());
            dataGrid.ItemsSource = m_machineAuth.Page;
            refreshBind();
        }
        /// <summary>
        /// 导入
        /// </summary>
        private void ConfirmImport_Click(object sender, RoutedEventArgs e)
        {
            //获取本地CNAS数据库信息
            DataBaseInfo targetDataBase = FileOperation.GetLocalCnasDB();

            bool cnasConnect = CnasDataOperationFact.CnasDataOperation().TestConnect(targetDataBase);
            if (!cnasConnect)
            {
                MessageBox.Show("CNAS数据库无法正常连接...", "提示");
                return;
            }

            // The machine text box holds the MAC address to look up; an existing row stops the
            // import with a message.
            string sql = "select * from macaddress where MAC_ADDRESS='" + EscapeSql(edtMachine.Text.Trim()) + "'";
            var dtTable = CnasDataOperationFact.CnasDataOperation().GetTableData(targetDataBase, sql);

            if (dtTable != null && dtTable.Rows.Count > 0)
            {
                MessageBox.Show("已经导入!");
            }
            else
            {
                StringBuilder strSql = new StringBuilder();
                // The plant code comes from the factory text box; the creation time is taken from
                // the database's now().
                strSql.Append("insert into macaddress(MAC_ADDRESS,PLANTCODE,CREATETIME,FACILITY_STYLE) VALUES('" + EscapeSql(edtMachine.Text.Trim()) + "','" + EscapeSql(edtFactory.Text.Trim()) + "',now(),'999')");

                bool ret=CnasDataOperationFact.CnasDataOperation().InsertTableData(targetDataBase, strSql.ToString());
                if(ret)
                {
                    AppLog.ServiceInfo("导入成功");
                    MessageBox.Show("导入成功...", "提示");
                    // Reloading replaces the whole MachineAuth, so the new row appears and any
                    // filter and page position are reset.
                    LoadData();
                    return;
                }
                else
                {
                    MessageBox.Show("导入失败...", "提示");
                    return;
                }
               
            }
        }

        /// <summary>
        /// Doubles backslashes first and then single quotes, so a value such as O'Brien becomes
        /// O''Brien inside the quoted SQL literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        private void DownloadActivationCode_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // The button sits in a grid row, so its DataContext is that row's Machine; other
            // contexts are ignored.
            Machine machine = btn.DataContext as Machine;
            if (machine != null)
            {
                // 生成激活码
                try
                {
                    string activationCode = GenerateActivationCode(machine.MachineCode);
                    // The suggested file name carries the machine code and today's date, matching
                    // the date baked into the code.
                    SaveFileDialog save = new SaveFileDialog()
                    {
                        FileName = string.Format("激活码_{0}_{1:yyyyMMdd}", machine.MachineCode, DateTime.Now),
                        DefaultExt = ".txt",
                        Filter = "文本文件|*.txt"
                    };
                    if (save.ShowDialog() == true)
                    {
                        System.IO.File.WriteAllText(save.FileName, activationCode);
                        MessageBox.Show("激活码已成功保存！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Only a saved file marks the row; cancelling the dialog changes nothing,
                        // and failures from hashing, the dialog or the write are shown in the
                        // error box.
                        machine.IsGenerated = true;
                        refreshBind();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("下载激活码失败: " + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private string GenerateActivationCode(string machineCode)
        {
            // 使用机器码和当前日期生成激活码
            using (MD5 md5 = MD5.Create())
            {
                // The date is part of the hash input, so the same machine code yields a different
                // activation code on another day.
                string input = machineCode + DateTime.Now.ToString("yyyyMMdd");
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                    // MD5 gives 16 bytes, each written as two uppercase hex digits; a dash follows
                    // bytes 4, 8 and 12 but not 16, giving four 8-character groups separated by
                    // dashes.
                    if ((i + 1) % 4 == 0 && i != hashBytes.Length - 1)
                    {
                        sb.Append("-");
                    }
                }
                return sb.ToString();
            }
        }
    }
}
