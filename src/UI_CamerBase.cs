using System.Windows.Forms;

namespace ZenviNo
{
    public partial class UI_CamerBase : Form
    {
        private static UI_CamerBase _instance;

        public static UI_CamerBase Instance
        {
            get
            {
                if (_instance == null || _instance.IsDisposed)
                    _instance = new UI_CamerBase();
                return _instance;
            }
        }

        public UI_CamerBase()
        {
            InitializeComponent();
        }
    }
}
