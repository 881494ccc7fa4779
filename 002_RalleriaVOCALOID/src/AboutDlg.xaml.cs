using System.Reflection;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public partial class AboutDlg : ModalDialogBase
    {
        #region インスタンスメソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AboutDlg()
        {
            InitializeComponent();
            Icon = Assets.Icon;
            xImage.Source = Assets.Splash;
            Assembly exe = Assembly.GetExecutingAssembly();
            AssemblyCopyrightAttribute copyrightAttr = exe.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0] as AssemblyCopyrightAttribute;
            string[] version = (exe.GetName().Version?.ToString() ?? string.Empty)?.Split('.');

            // When App.Yvs equals the one YVS value named here, the LiteSuffix text is added after
            // the three version parts.
            xVersion.Content = App.Yvs == YVS.E9413638C757 ? "Version " + version[0] + "." + version[1] + "." + version[2] + Design.UI.General.LiteSuffix : "Version " + version[0] + "." + version[1] + "." + version[2];
            xCopyright.Content = copyrightAttr.Copyright;
        }
        #endregion
    }
}
