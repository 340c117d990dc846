/*
 * Holds one quote-grid column's settings (display name, call and put flags, binding path) and
 * raises PropertyChanged when any of them changes, so bound views can refresh. The bar-value flag
 * is shared state. The constructor derives it by comparing the binding path with
 * mCommon.BarValuePropertyName on the injected control. Setting it true writes that name back, may
 * send a message, and clears the flag on the other columns in the settings window's colDatas list.
 */
using I4Framework;
using System.ComponentModel;

namespace RenteTo
{
    public class ColumnData : INotifyPropertyChanged
    {
                    /// <summary>
                    /// Supplies mCommon and the settings window's column list; the constructor
                    /// dereferences it at once, so it must not be null.
                    /// </summary>
                    public UserControl1 globalUserControl;
                    bool                _Call;
                    bool                _Put;
                    string              _Name;
                    string              _BindingPath;
                    bool                _IsBarValue;

                    public event        PropertyChangedEventHandler PropertyChanged;
                    /// <summary>
                    /// Raises PropertyChanged only when at least one handler is attached; propName
                    /// must match the property name for bindings to react.
                    /// </summary>
                    protected void      Notify(string propName)
                    {
                          if (PropertyChanged != null)
                          {
                                PropertyChanged(this, new PropertyChangedEventArgs(propName));
                          }
                    }
                    public ColumnData(string name, bool call, bool put, string bindingpath, UserControl1 input)
                    {
                          globalUserControl = input;
                          _Name = name;
                          _Call = call;
                          _Put = put;
                          _BindingPath = bindingpath;
                          // Sets the flag directly rather than through IsBarValue, so construction
                          // sends no message and leaves other columns alone. Example: with
                          // BarValuePropertyName "Volume" and bindingpath "Volume", the new column
                          // starts with IsBarValue true.
                          if (_BindingPath == globalUserControl.mCommon.BarValuePropertyName)
                                _IsBarValue = true;
                          else
                                _IsBarValue = false;
                    }

                    public string RowTitle
                    {
                          get
                          {
                                return "";
                          }
                          set
                          {
                          }
                    }
                    public bool Call
                    {
                          get
                          {
                                return _Call;
                          }
                          set
                          {
                                // Each setter returns early on an unchanged value, so assigning
                                // the current value raises no notification.
                                if (_Call == value) return;
                                _Call = value;
                                Notify("Call");
                          }
                    }

                    public bool Put
                    {
                          get
                          {
                                return _Put;
                          }
                          set
                          {
                                if (_Put == value) return;
                                _Put = value;
                                Notify("Put");
                          }
                    }

                    public string Name
                    {
                          get
                          {
                                return _Name;
                          }
                          set
                          {
                                if (_Name == value) return;
                                _Name = value;
                                Notify("Name");
                          }
                    }

                    public string BindingPath
                    {
                          get
                          {
                                return _BindingPath;
                          }
                          set
                          {
                                if (_BindingPath == value) return;
                                _BindingPath = value;
                                Notify("BindingPath");
                          }
                    }

                    public bool IsBarValue
                    {
                          get
                          {
                                return _IsBarValue;
                          }
                          set
                          {
                                if (_IsBarValue == value) return;
                                _IsBarValue = value;
                                Notify("IsBarValue");
            
                // Only the change to true spreads to other state; setting false just notifies and
                // leaves BarValuePropertyName as it was.
                if (_IsBarValue == true)
                {
                // Written before the loop below so the comparison there uses the new name.
                globalUserControl.mCommon.BarValuePropertyName = BindingPath;
                // The message goes out only when BarValueShowHide is exactly the string "1".
                if (globalUserControl.mCommon.BarValueShowHide == "1")
                {
                    Func.SendMessage(this, Define.MessageType.INTER, globalUserControl.mCommon.BarValuePropertyName, "OptionTrader_ChangeBarValue");
                }
                // Clearing another column re-enters this setter with false, which notifies but
                // goes no further, so the loop does not recurse. This column is skipped because
                // its own path matches, and any other column with the same binding path also keeps
                // its flag.
                foreach (ColumnData da in globalUserControl.TQuoteControl.setting_win.colDatas)
                {
                    if (da.BindingPath != globalUserControl.mCommon.BarValuePropertyName)
                        da.IsBarValue = false;
                        }
                }
            }
        }
    }
}
