/*
 * Keeps the school servers the user has signed in to and the one in use. The shared SchoolVM reads
 * the list from SchoolList.xml in the app cache directory, takes the first entry as current and
 * copies its IP and Port into MainConstantConfig. SaveCurSchool moves a school to the front and
 * writes the whole list back. SelectSchool changes the current school and the config, then sends
 * ChangeMainView. LoginViewModel checks the account and password before the HTTP login and reports
 * the outcome through ErrorText or an HttpLoginOk message.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using XiaoXin.Core;
using XiaoXin.Core.Config;
using XiaoXin.Core.Data;
using XiaoXin.Core.Helpers;
using XiaoXin.Core.SiYeCao;
using XiaoXin.Core.XMessage;

namespace XiaoXin.Login.ViewModel
{
    /// <summary>
    /// One saved school entry, written as an element of SchoolList.xml. Only SchoolName raises
    /// change notification, so changes to the other properties do not update bound views.
    /// </summary>
    public class SchoolModel : ObservableObject
    {
        private string schoolName;

        public string SchoolName
        {
            get { return schoolName; }
            set
            {
                schoolName = value;
                RaisePropertyChanged("SchoolName");
            }
        }

        public string SchoolId { get; set; }
        public string IP { get; set; }
        public string Port { get; set; }
        public string ServerName { get; set; }
        public bool IsSchoolSkyDrive { get; set; }
    }

    /// <summary>
    /// The schools signed in to, newest first, kept in an XML file. The newest is the current one
    /// at start, and the server's address is taken from it.
    /// </summary>
    public class SchoolListViewModel : ViewModelBase
    {
        public static readonly string SchoolListPath = ApplicationDataCacheDir.AppDataCacheDir + "\\SchoolList.xml";
        /// <summary>
        /// Must stay below SchoolListPath. Static fields initialize in text order, and this
        /// constructor reads the path.
        /// </summary>
        public static readonly SchoolListViewModel SchoolVM = new SchoolListViewModel();
        private SchoolModel cusSchool;

        public SchoolListViewModel()
        {
            List<SchoolModel> saved;
            // When saved comes back null, the next line starts the list empty.
            XmlSerializerHelper<List<SchoolModel>>.DeSerialize(SchoolListPath, out saved);
            Schools = new ObservableCollection<SchoolModel>(saved ?? new List<SchoolModel>());
            // With no saved school, the current one is a new entry holding the configured IP and
            // Port, so the next two lines write the same values back and nothing changes.
            CusSchool = Schools.FirstOrDefault() ?? new SchoolModel { IP = MainConstantConfig.IP, Port = MainConstantConfig.Port };
            MainConstantConfig.IP = CusSchool.IP;
            MainConstantConfig.Port = CusSchool.Port;
        }

        public ObservableCollection<SchoolModel> Schools { get; private set; }

        public SchoolModel CusSchool
        {
            get { return cusSchool; }
            set
            {
                cusSchool = value;
                RaisePropertyChanged("CusSchool");
            }
        }

        /// <summary>
        /// Puts the school first, in place of an earlier entry of the same school and server.
        /// </summary>
        public void SaveCurSchool(SchoolModel school)
        {
            // An entry is replaced when it is the same object or has the same SchoolId, IP and
            // Port, whatever its name. For example, saving {5, a, 80} into [{5, a, 80}, {6, b,
            // 80}] gives [new {5, a, 80}, {6, b, 80}]. ToList collects the matches first, because
            // removing from Schools while enumerating a Where over it would throw.
            foreach (SchoolModel old in Schools.Where(s => s == school || (s.SchoolId == school.SchoolId && s.IP == school.IP && s.Port == school.Port)).ToList())
            {
                Schools.Remove(old);
            }
            Schools.Insert(0, school);
            // The whole list is written on every save, so the file's order always matches Schools.
            XmlSerializerHelper<List<SchoolModel>>.Serialize(SchoolListPath, Schools.ToList());
        }

        public void SelectSchool(SchoolModel school)
        {
            CusSchool = school;
            MainConstantConfig.IP = school.IP;
            MainConstantConfig.Port = school.Port;
            // Sends 0 with ChangeMainView, while the sign-in view's school-list click sends 2.
            XMessageManager.MessageMnger.XSend<int>(0, XMessageType.ChangeMainView);
        }
    }

    /// <summary>
    /// The sign-in view's data: the account, the password, and the error text that
    /// GetOrgChartFailed sets.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private string errorText;

        public LoginViewModel()
        {
            // The handler is registered at construction, so any GetOrgChartFailed message sent
            // while this view model lives replaces ErrorText.
            XMessageManager.MessageMnger.XRegister<string>(this, XMessageType.GetOrgChartFailed, text => ErrorText = text);
        }

        public string Account { get; set; }
        public string Password { get; set; }

        public string ErrorText
        {
            get { return errorText; }
            set
            {
                errorText = value;
                RaisePropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// An empty account or password is refused before any call; a good sign-in sends
        /// HttpLoginOk.
        /// </summary>
        public void Login()
        {
            // An account of only whitespace is refused, but a password only when empty. The
            // account is trimmed before sending, while the password goes as typed.
            if (string.IsNullOrWhiteSpace(Account) || string.IsNullOrEmpty(Password))
            {
                ErrorText = "请输入账号和密码!";
                return;
            }
            HttpResult result;
            if (!new SiYeCaoHttpProxy().Login(Account.Trim(), Password, out result))
            {
                ErrorText = result.msg;
                return;
            }
            // Clearing the error before HttpLoginOk is sent removes the text left by an earlier
            // failed try.
            ErrorText = null;
            XMessageManager.MessageMnger.XSend<NotificationMessage>(new NotificationMessage("登录成功"), XMessageType.HttpLoginOk);
        }
    }
}
