/*
 * Defines three bindable row models for a WPF margin-query view: column-selection entries,
 * trading-account entries, and name/value margin rows with a text brush. Each implements
 * INotifyPropertyChanged. Each setter raises PropertyChanged only when the new value differs from
 * the stored one, so bound controls refresh without redundant events. AccountData builds its type
 * label and display text once, in its constructor; later changes through the setters do not
 * rebuild AccountDisplay. ColumnMarginData takes its brush from static brushes on
 * TWQueryMarginModule when it is constructed.
 */
namespace TWQueryMargin {
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Resources;

using Microsoft.Win32;
using Newtonsoft.Json;
using I4Framework;

public class ColumnData : INotifyPropertyChanged
{
    private bool _Check;
    private bool _Enable;
    private string _Name;

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged with the given property name, and does nothing when no handler is
    /// attached.
    /// </summary>
    protected void Notify(string propName)
    {
        if (this.PropertyChanged != null)
        {
            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// The call argument sets the initial Check state; enable defaults to true.
    /// </summary>
    public ColumnData(string name, bool call, bool enable = true)
    {
        _Name = name;
        _Check = call;
        _Enable = enable;
    }

    /// <summary>
    /// Always reads as an empty string and discards writes, so binding to it shows nothing and
    /// never raises a change.
    /// </summary>
    public string RowTitle
    {
        get { return "";  }
        set { }
    }
    public bool Check
    {
        set
        {
            // Assigning the current value returns early, so no PropertyChanged event fires.
            if (_Check == value) return;
            _Check = value;
            this.Notify("Check");
        }
        get
        {
            return _Check;
        }
    }
    public bool Enable
    {
        set
        {
            if (_Enable == value) return;
            _Enable = value;
            this.Notify("Enable");
        }
        get
        {
            return _Enable;
        }
    }
    public string Name
    {
        set
        {
            if (_Name == value) return;
            _Name = value;
            this.Notify("Name");
        }
        get
        {
            return _Name;
        }
    }
}

public class AccountData : INotifyPropertyChanged
{
    private string _AccountType;
    private string _Account;
    private string _AccountName;
    private string _BrokerID;
    private string _AccountDisplay;

    public event PropertyChangedEventHandler PropertyChanged;
    protected void Notify(string propName)
    {
        if (this.PropertyChanged != null)
        {
            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// All strings start empty except AccountDisplay, which stays null.
    /// </summary>
    public AccountData()
    {
        _Account = "";
        _AccountName = "";
        _BrokerID = "";
        _AccountType = "";
    }

    public AccountData(string account, string accountname, string brokerid, string stype)
    {
        // Labels for the stock, future and option type codes are fetched by key through
        // GetResource, with a second argument per key, then converted to strings.
        string Stock = I4Framework.Func.GetResource("KeyTrader.AccountManager.Stock", "证").ToString();
        string Future = I4Framework.Func.GetResource("KeyTrader.AccountManager.Future", "期").ToString();
        string Option = I4Framework.Func.GetResource("KeyTrader.AccountManager.Option", "权").ToString();

        if (stype != null)
        {
            // The letters S, F and O are replaced in that order. When stype is null, _AccountType
            // stays null, the loop below is skipped, and the type becomes an empty string.
            _AccountType = stype.Replace("S", Stock).Replace("F", Future).Replace("O", Option);
        }

        string temp = "";
        // Joins every character of the replaced type with "/". For example, with single-character
        // labels X and Y, "SF" becomes "XY" and then "X/Y". A multi-character label would be split
        // character by character.
        for (int i = 0; _AccountType != null && i < _AccountType.Count<char>(); i++)
        {
            if (i == 0)
            {
                temp = _AccountType[i].ToString();
            }
            else
            {
                System.Text.StringBuilder str1 = new System.Text.StringBuilder();
                str1.Append(temp).Append("/").Append(_AccountType[i].ToString());
                temp = str1.ToString();
            }
        }
        _AccountType = temp;

        _Account = account;
        _AccountName = accountname;
        _BrokerID = brokerid;
        // Accounts starting with "1999_" or "1998_" are shown whole. Other accounts drop
        // everything up to and including the first "-", so "ab-123" shows as "123". With no "-",
        // IndexOf gives -1 and Substring(0) keeps the whole account. A null account throws here.
        string matrix = _Account.StartsWith("1999_") || _Account.StartsWith("1998_") ? _Account: _Account.Substring(_Account.IndexOf("-") + 1);
        // Yields type, a space, the trimmed account, then the name in parentheses, e.g. "X/Y 123
        // (name)".
        _AccountDisplay = _AccountType + " " + matrix + " (" + _AccountName + ")";
    }

    public string AccountType
    {
        set
        {
            if (_AccountType == value) return;
            _AccountType = value;
            this.Notify("AccountType");
        }   
        get
        {
            return _AccountType;
        }
    }
    public string Account
    {
        set
        {
            if (_Account == value) return;
            _Account = value;
            this.Notify("Account");
        }
        get
        {
            return _Account;
        }
    }
    public string AccountName
    {
        set
        {
            if (_AccountName == value) return;
            _AccountName = value;
            this.Notify("AccountName");
        }
        get
        {
            return _AccountName;
        }
    }
    public string BrokerID
    {
        set
        {
            if (_BrokerID == value) return;
            _BrokerID = value;
            this.Notify("BrokerID");
        }
        get
        {
            return _BrokerID;
        }
    }
    /// <summary>
    /// Only the constructor composes this value; the setter stores whatever string it is given,
    /// without checking it against the other fields.
    /// </summary>
    public string AccountDisplay
    {
        set
        {
            if (_AccountDisplay == value) return;
            _AccountDisplay = value;
            this.Notify("AccountDisplay");
        }
        get
        {
            return _AccountDisplay;
        }
    }
}

public class ColumnMarginData : INotifyPropertyChanged
{
    private string _Name;
    private string _Value;
    private bool _Enable;
    private System.Windows.Media.SolidColorBrush _Color;
    private bool _Header;

    public event PropertyChangedEventHandler PropertyChanged;
    protected void Notify(string propName)
    {
        if (this.PropertyChanged != null)
        {
            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// When different is true the row takes Foreground_Up, otherwise Foreground_Par. The fields are
    /// assigned directly, so construction raises no events. Header defaults to false and enable to
    /// true.
    /// </summary>
    public ColumnMarginData(string name, string value, bool different, bool Header = false, bool enable = true)
    {
        _Name = name;
        _Value = value;
        _Enable = enable;

        _Header = Header;
        _Color = different ? TWQueryMarginModule.Foreground_Up : TWQueryMarginModule.Foreground_Par;
    }

    public string RowTitle
    {
        get { return ""; }
        set { }
    }

    public string Value
    {
        set
        {
            if (_Value == value) return;
            _Value = value;
            this.Notify("Value");
        }
        get
        {
            return _Value;
        }
    }
    public bool Enable
    {
        set
        {
            if (_Enable == value) return;
            _Enable = value;
            this.Notify("Enable");
        }
        get
        {
            return _Enable;
        }
    }
    public bool Header
    {
        set
        {
            if (_Header == value) return;
            _Header = value;
            this.Notify("Header");
        }
        get
        {
            return _Header;
        }
    }
    public string Name
    {
        set
        {
            if (_Name == value) return;
            _Name = value;
            this.Notify("Name");
        }
        get
        {
            return _Name;
        }
    }
    public System.Windows.Media.SolidColorBrush Color
    {
        set
        {
            // Brushes are compared by reference, so assigning a new brush of the same colour still
            // raises a change.
            if (_Color == value) return;
            _Color = value;
            this.Notify("Color");
        }
        get
        {
            return _Color;
        }
    }
}

}
