using System.Windows;
using CnasSynchronousCommon;


namespace CNAS_Authorize
{
    /// <summary>
    /// WPF Application类，系统入口
    /// </summary>
    public partial class App : Application
    {
    
    }
}
