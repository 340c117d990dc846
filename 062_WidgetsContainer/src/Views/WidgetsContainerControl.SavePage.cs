/*
 * Saves the current page layout as an MdiContainerSettings record under PAGE_FILE plus the page
 * name. DoSavePage queues the work on the control's Dispatcher and blocks until it finishes. The
 * queued work captures the host window's position, size and state. It then makes two passes: one
 * over the MdiChild windows docked in PART_MdiContainer (including children held inside grouping
 * containers), and one over the detached floating windows in MdiChild.list_all_detachWindow. For
 * each window it records geometry and menu context, and for each tab it records a setting string
 * assembled from the widget, its DataContext and several per-control dictionaries.
 */
namespace WidgetsContainer.Views
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using WPF.MDI;
    using Common = WidgetsContainer.Common;
    using TCoreAPI;
    using Puzzle.Predefine.Domains;
    using System.Collections.Concurrent;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Domains.Menu;
    using Newtonsoft.Json;
    using Puzzle.Predefine.Interfaces;	
	using System.Xml.Linq;
	using Newtonsoft.Json.Linq;

    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : UserControl
    {
		#region 儲存版面
		/// <summary>
		/// Records the layout under page_name and, for a child window, renames that window to
		/// match. It reads the shared fields dict_StartUpParam, dict_hashCode_startUpParam,
		/// dict_mdichild_widgetTitle and dict_widget_settingString, and writes the shared pageName
		/// field, so it has to run after the layout has been loaded and these dictionaries filled.
		/// </summary>
		private void DoSavePage(string page_name)
		{
			CommonLogs.Debug(this, "[DoSavePage] page_name=" + page_name + " isLayoutLoadedOK=" + isLayoutLoadedOK);
			// A null or empty name has no file to save under, so the call returns before anything
			// is queued.
			if (string.IsNullOrEmpty(page_name))
			{
				return;
			}
			// Until the layout load has reported success, saving would overwrite the stored page
			// with an incomplete one, so the call returns without saving.
			if (!isLayoutLoadedOK)
			{
				return;
			}			
			// The work touches WPF elements, so it is queued on this control's Dispatcher. The
			// trailing Wait() blocks the caller until the queued delegate has run, so the page has
			// been written (or the failure logged) when DoSavePage returns.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
				{
					try
					{
						// pageName is a shared field. Setting it here means later code in this
						// class sees the name most recently saved.
						pageName = page_name;
						var config_setting = new MdiContainerSettings()
						{
							FileName = pageName,
						};
						// In MiniMode 1 the stored MainWindow_Height and MainWindow_Width are
						// saved instead of the live window's size. Only the position comes from
						// thisWindow.
						if (MiniMode == 1)
						{
							config_setting.X = thisWindow.Left;
							config_setting.Y = thisWindow.Top;
							config_setting.Height = MainWindow_Height;
							config_setting.Width = MainWindow_Width;
						}
						else
						{
							config_setting.X = thisWindow.Left;
							config_setting.Y = thisWindow.Top;
							// A maximized window's Height and Width are not written, so the
							// settings keep their default size and the window is not restored at
							// full-screen dimensions.
							if (thisWindow.WindowState != System.Windows.WindowState.Maximized)
							{
								config_setting.Height = thisWindow.Height;
								config_setting.Width = thisWindow.Width;
							}
						}
						// In MiniMode 1 the saved state is previous_windowState rather than the
						// window's current state.
						if (MiniMode == 1)
						{
							config_setting.WindowState = this.previous_windowState;
						}
						else
						{
							config_setting.WindowState = thisWindow.WindowState;
						}
						// An empty container yields null and the whole docked pass is skipped.
						// Otherwise the children are copied into a list, which can be sorted and
						// extended without touching the container.
						var list_MdiChild = PART_MdiContainer.Children.Count == 0 ? null : PART_MdiContainer.Children.ToList();
						if (list_MdiChild != null)
						{
							// Sorting by ascending Panel ZIndex puts the back-most window first,
							// so the Z values assigned below follow the on-screen stacking order.
							list_MdiChild.Sort((MdiChild x, MdiChild y) => { return Panel.GetZIndex(x).CompareTo(Panel.GetZIndex(y)); });
							// mix_index becomes each saved window's Z and is only incremented when
							// a window is actually saved. For example, children with ZIndex 2, 5
							// and 9, where the middle one is skipped, are stored with Z 0 and 1.
							int mix_index = 0;
							List<MdiChild> list_groupMdiChild = new List<MdiChild>();
							// Children of a grouping MdiChild live in that child's own
							// MdiContainer rather than in PART_MdiContainer. They are gathered
							// here so they are saved as well.
							foreach (var mdi_child in list_MdiChild)
							{
								if (mdi_child.Grouping && (mdi_child.AddGroupingContainerFrameworkElement != null))
								{
									var mdiContainer = mdi_child.AddGroupingContainerFrameworkElement as MdiContainer;
									if (mdiContainer != null)
									{										
										foreach (var group_mdiChild in mdiContainer.Children)
										{
											list_groupMdiChild.Add(group_mdiChild);											
										}
									}
								}
							}
							// The grouped children are appended after the sort, so they come after
							// all top-level children and receive the highest Z values whatever
							// their own ZIndex.
							list_MdiChild.AddRange(list_groupMdiChild);
							// All saved coordinates and sizes are divided by this scale. With a
							// scale of 1.5, a window at X 300 with width 600 is stored as X 200
							// and width 400.
							var screenScale = Common.GetScreenScale();
							foreach (var mdi_child in list_MdiChild)
							{							
								// A window is saved if it is minimized, or if it is not collapsed
								// and not fully transparent. Hidden, non-minimized windows are
								// left out of the page.
								if (mdi_child.WindowState == WindowState.Minimized ||
									(mdi_child.Visibility != Visibility.Collapsed && mdi_child.Opacity != 0))
								{
									// Windows in the two flash order box lists are never written
									// to the page and take no Z index.
									if (list_flashOrderBox.Contains(mdi_child) ||
										list_flashOrderBox_detach.Contains(mdi_child))
									{										
										continue;
									}
									// A grouping window is stored without a MenuContextList. It is
									// identified by a GroupID taken from the hash code of its
									// grouping container, and its tabs are not written
									// individually.
									if (mdi_child.Grouping)
									{
										var layoutSettingGroup = new MdiChildSetting()
										{
											X = mdi_child.Position.X / screenScale,
											Y = mdi_child.Position.Y / screenScale,
											Z = mix_index,
											Height = mdi_child.Height / screenScale,
											Width = mdi_child.Width / screenScale,
											MenuContextList = null,
											WindowState = mdi_child.WindowState,
											Topmost = mdi_child.Topmost,
											AutoHideTitle = mdi_child.AutoHideTitle,
											OriginalX = mdi_child.originalDimension.X / screenScale,
											OriginalY = mdi_child.originalDimension.Y / screenScale,
											OriginalHeight = mdi_child.originalDimension.Height / screenScale,
											OriginalWidth = mdi_child.originalDimension.Width / screenScale
										};
										// A start-up parameter is attached only when the title is
										// non-empty and has an entry in dict_StartUpParam, which
										// is keyed by window title.
										if (!String.IsNullOrEmpty(mdi_child.Title) && dict_StartUpParam.ContainsKey(mdi_child.Title))
										{
											layoutSettingGroup.StartUpParam = dict_StartUpParam[mdi_child.Title];
										}
										var mdiContainerGroup = mdi_child.AddGroupingContainerFrameworkElement as MdiContainer;
										if (mdiContainerGroup != null)
										{
											// The GroupID is the hash code of the container
											// object, so it pairs related entries within this one
											// save rather than naming the group in a lasting way.
											layoutSettingGroup.GroupID = mdiContainerGroup.GetHashCode();
										}
										// Without a tab control the saved SelectedIndex defaults
										// to 0.
										if (mdi_child.PART_TabControl != null)
										{											
											layoutSettingGroup.SelectedIndex = mdi_child.PART_TabControl.SelectedIndex;											
										}
										else
										{
											layoutSettingGroup.SelectedIndex = 0;
										}
										config_setting.LayoutSettingCollection.Add(layoutSettingGroup);
										mix_index += 1;
									}
									else if (mdi_child.Tag != null)
									{										
										// Only windows whose Tag is a List<MenuContext> are saved
										// in this branch, and only if the first entry's RegionType
										// text is not in ToolWindowRegionTypes. A Tag of any other
										// type skips the window. The first entry is indexed
										// directly, so each list is expected to hold at least one
										// MenuContext.
										var list_MenuContext = mdi_child.Tag as List<MenuContext>;
										if (list_MenuContext != null && !ToolWindowRegionTypes.Contains(list_MenuContext[0].RegionType.ToString()))
										{
											var layoutSetting = new MdiChildSetting()
											{											
												X = mdi_child.Position.X / screenScale,
												Y = mdi_child.Position.Y / screenScale,
												Z = mix_index,
												Height = mdi_child.Height / screenScale,
												Width = mdi_child.Width / screenScale,
												MenuContextList = list_MenuContext.ToList(),
												WindowState = mdi_child.WindowState,
												IsGroupMdiChild = mdi_child.IsGroupMdiChild,
												MdiChildGroupId = mdi_child.MdiChildGroupId,
												GroupColorIndex = mdi_child.GroupColorIndex,
												Topmost = mdi_child.Topmost,
												AutoHideTitle = mdi_child.AutoHideTitle,
												OriginalX = mdi_child.originalDimension.X / screenScale,
												OriginalY = mdi_child.originalDimension.Y / screenScale,
												OriginalHeight = mdi_child.originalDimension.Height / screenScale,
												OriginalWidth = mdi_child.originalDimension.Width / screenScale
											};
											if (!String.IsNullOrEmpty(mdi_child.Title) && dict_StartUpParam.ContainsKey(mdi_child.Title))
											{
												layoutSetting.StartUpParam = dict_StartUpParam[mdi_child.Title];
											}
											// For a window inside a group, GroupID is the hash
											// code of its Container. A group's member windows
											// share that value, which ties them together in the
											// saved page.
											if (mdi_child.IsGroup)
											{
												layoutSetting.GroupID = mdi_child.Container.GetHashCode();
											}
											if (mdi_child.PART_TabControl != null)
											{												
												layoutSetting.SelectedIndex = mdi_child.PART_TabControl.SelectedIndex;												
											}
											else
											{
												layoutSetting.SelectedIndex = 0;
											}
											// The entry is added to the page before its tabs are
											// filled in. The TabItemSetting objects below are
											// added to layoutSetting.SettingStringCollection, so
											// they appear in the saved page once serialized.
											config_setting.LayoutSettingCollection.Add(layoutSetting);
											mix_index += 1;
											// Each tab gets one TabItemSetting. Its SettingString
											// is built in stages, and a later stage replaces an
											// earlier one: ITempWidget, then the item as
											// IMasterWidget, then its DataContext as
											// IMasterWidget. After that come the title and
											// start-up parameter merges, and finally the custom
											// header and colour status.
											foreach (FrameworkElement item in mdi_child.ItemsSource)
											{
												var tabItem = new TabItemSetting();									
												layoutSetting.SettingStringCollection.Add(tabItem);
												#region 	
												// For a temporary widget, its own setting string is
												// tried first. If the call throws, the error is
												// logged and the string is treated as empty, so one
												// bad widget does not stop the save.
												var tempWidget = item as ITempWidget;
												if (tempWidget != null)
												{	
													CommonLogs.Debug(this,"[DoSavePage] GetSettingString......1 start " + item.GetType());
													try
													{
														tabItem.SettingString = tempWidget.GetSettingString();
													}
													catch(Exception ex)
													{
														CommonLogs.Error(this, ex);
														tabItem.SettingString = "";
													}
													// When the widget gives no setting string, a JSON
													// object is built from its tab title under "Tag"
													// plus whatever symbol data its WidgetArgs carries.
													// The type of WidgetArgs decides which keys are
													// written.
													if (string.IsNullOrEmpty(tabItem.SettingString))
													{																												
														var setting = new JObject();
														setting["Tag"] = tempWidget.TabTitle; 
														if (tempWidget.WidgetArgs != null)
														{															
															// A single ClassTypeInfo writes the three keys
															// _SymbolType, _ExchangeInfoCode and
															// _ClassTypeInfoCode.
															var symbol_obj = tempWidget.WidgetArgs as ClassTypeInfo;
															if (symbol_obj != null)
															{										
																var symbol_type = symbol_obj.SymbolType.ToString();
																var exchange_type = symbol_obj.ExchangeInfo.Code;
																var class_type = symbol_obj.Code;
																setting["_SymbolType"] = symbol_type;
																setting["_ExchangeInfoCode"] = exchange_type;
																setting["_ClassTypeInfoCode"] = class_type;
															}
															else
															{
																// A list of ClassTypeInfo writes comma-joined lists
																// in matching order. For two entries with codes A
																// and B, _ClassTypeInfoCodeList becomes "A,B", and
																// the symbol and exchange lists line up position by
																// position.
																var ClassTypeInfos = tempWidget.WidgetArgs as List<ClassTypeInfo>;
																if (ClassTypeInfos != null)
																{
																	List<string> symbolList = new List<string>();
																	List<string> exchangeList = new List<string>();
																	List<string> classList = new List<string>();
																	foreach(var symbol_info in ClassTypeInfos)
																	{																								
																		var symbol_type = symbol_info.SymbolType.ToString();
																		var exchange_type = symbol_info.ExchangeInfo.Code;
																		var class_type = symbol_info.Code;
																		symbolList.Add(symbol_type);
																		exchangeList.Add(exchange_type);
																		classList.Add(class_type);
																	}
																	setting["_SymbolTypeList"] = string.Join(",", symbolList);
																	setting["_ExchangeInfoCodeList"] = string.Join(",", exchangeList);
																	setting["_ClassTypeInfoCodeList"] = string.Join(",", classList);
																}
																else
																{
																	// A ClassTypeInfo paired with a string writes the
																	// same three keys as a single ClassTypeInfo, plus
																	// the string under _Type.
																	var ClassTypeInfoWithType = tempWidget.WidgetArgs as Tuple<ClassTypeInfo, string>;
																	if (ClassTypeInfoWithType != null)
																	{
																		var classTypeInfo = ClassTypeInfoWithType.Item1;   							
																		var symbol_type = classTypeInfo.SymbolType.ToString();
																		var exchange_type = classTypeInfo.ExchangeInfo.Code;
																		var class_type = classTypeInfo.Code;
																		var _Type = ClassTypeInfoWithType.Item2;
																		setting["_SymbolType"] = symbol_type;
																		setting["_ExchangeInfoCode"] = exchange_type;
																		setting["_ClassTypeInfoCode"] = class_type;
																		setting["_Type"] = _Type;
																	}
																	else
																	{
																		// A SymbolInfoBase contributes only its Symbol. Any
																		// other WidgetArgs type leaves just the Tag key.
																		var symbolInfoBase = tempWidget.WidgetArgs as SymbolInfoBase;
																		if (symbolInfoBase != null)
																		{																														
																			setting["Symbol"] = symbolInfoBase.Symbol;
																		}
																	}
																}
															}
														}
														// The start-up parameter for a temporary widget is
														// looked up by the hash code of its RealContent.
														// When found, it is added to the object before
														// serializing, so the stored string carries
														// WidgetStartUpParam.
														if(dict_hashCode_startUpParam.TryGetValue(tempWidget.RealContent.GetHashCode(), out string startUpParam) && setting != null)
														{
															setting["WidgetStartUpParam"] = startUpParam;
															tabItem.SettingString = JsonConvert.SerializeObject(setting);
														}														
														tabItem.SettingString = JsonConvert.SerializeObject(setting);														
														CommonLogs.Debug(this,"[DoSavePage] GetSettingString......1 " + tabItem.SettingString);
													}
												}
												#endregion									
												// The per-window title comes from
												// dict_mdichild_widgetTitle, keyed by the MdiChild's
												// hash code. When there is no entry it stays empty
												// and no WidgetTitle is merged.
												var widgetTitle_in_mdichild = "";
												if(dict_mdichild_widgetTitle.ContainsKey(mdi_child.GetHashCode()))
												{
													widgetTitle_in_mdichild = dict_mdichild_widgetTitle[mdi_child.GetHashCode()];	
												}											
												#region 											
												// When the item itself is an IMasterWidget, its
												// setting string replaces whatever the
												// temporary-widget stage produced. If the string is
												// empty, the value cached for this widget in
												// dict_widget_settingString is used. If there is no
												// cached value either, the earlier SettingString is
												// kept.
												var masterWidget = item as IMasterWidget;
												if (masterWidget != null)
												{
													CommonLogs.Debug(this,"[DoSavePage] GetSettingString......3 start " + item.GetType());
													var settingString = "";
													try
													{
														settingString = masterWidget.GetSettingString();
													}
													catch(Exception ex)
													{
														CommonLogs.Error(this, ex);
														settingString = "";
													}
													if (!string.IsNullOrEmpty(settingString))
													{
														tabItem.SettingString = settingString;
													}							
													else
													{
														if (dict_widget_settingString.TryGetValue(masterWidget, out string value))
														{
															tabItem.SettingString = value;
														}					
													}
													CommonLogs.Debug(this,"[DoSavePage] GetSettingString......3 " + settingString);    
													// Filter accounts are stored per window, not per
													// tab. Each tab with a non-empty list overwrites
													// FilterAccountList, so in a window with several
													// such tabs the last one wins.
													var list_filterAccout = new List<string>();
													if (masterWidget.MdiWindow != null)
													{
														list_filterAccout = masterWidget.MdiWindow.GetFilterAccount();
													}
													if (list_filterAccout.Count > 0)
													{
														layoutSetting.FilterAccountList = list_filterAccout.ToList();
													}
													// Errors while merging the JSON are logged and leave
													// SettingString as it was, so a tab whose string is
													// not valid JSON is still saved as is.
													try
													{
														//加入判斷
														if (!string.IsNullOrEmpty(widgetTitle_in_mdichild) && tabItem.SettingString != null)
														{
															// The title is merged only if SettingString parses
															// to a JSON object. A plain string or an array makes
															// json null, and the setting is left unchanged.
															var json = JsonConvert.DeserializeObject(tabItem.SettingString) as JObject;
															if(json != null)
															{
																json["WidgetTitle"] = widgetTitle_in_mdichild;
																tabItem.SettingString = JsonConvert.SerializeObject(json);
															}														
														}														
														// The start-up parameter here is looked up by the
														// hash code of the tab item itself, not its
														// RealContent, and is merged into the JSON the same
														// way as the title.
														if(dict_hashCode_startUpParam.TryGetValue(item.GetHashCode(), out string startUpParam) && tabItem.SettingString != null)
														{
															var json = JsonConvert.DeserializeObject(tabItem.SettingString) as JObject;
															if(json != null)
															{
																json["WidgetStartUpParam"] = startUpParam;
																tabItem.SettingString = JsonConvert.SerializeObject(json);
															}														
														}																												
													}
													catch (Exception ex)
													{
														CommonLogs.Error(this, ex);
													}
												}												
												#endregion
												
												#region 
												// A view whose DataContext is an IMasterWidget is
												// handled the same way. Because this stage runs
												// after the previous one, its non-empty string takes
												// priority over both earlier stages.
												var interfaceIMasterWidget = item.DataContext as IMasterWidget;
												if (interfaceIMasterWidget != null)
												{
													CommonLogs.Debug(this,"[DoSavePage] GetSettingString......5 start " + item.GetType());
													var settingString = "";
													try
													{
														settingString = interfaceIMasterWidget.GetSettingString();
													}
													catch(Exception ex)
													{
														CommonLogs.Error(this, ex);
														settingString = "";
													}
													if (!string.IsNullOrEmpty(settingString))
													{
														tabItem.SettingString = settingString;
													}							
													else
													{
														if (dict_widget_settingString.TryGetValue(interfaceIMasterWidget, out string value))
														{
															tabItem.SettingString = value;
														}					
													}
													CommonLogs.Debug(this,"[DoSavePage] GetSettingString......5 " + settingString); 
													var list_filterAccout = new List<string>();
													if (interfaceIMasterWidget.MdiWindow != null)
													{
														list_filterAccout = interfaceIMasterWidget.MdiWindow.GetFilterAccount();
													}
													if (list_filterAccout.Count > 0)
													{
														layoutSetting.FilterAccountList = list_filterAccout.ToList();
													}
													try
													{
														//加入判斷
														if (!string.IsNullOrEmpty(widgetTitle_in_mdichild) && tabItem.SettingString != null)
														{
															var json = JsonConvert.DeserializeObject(tabItem.SettingString) as JObject;
															if(json != null)
															{
																json["WidgetTitle"] = widgetTitle_in_mdichild;
																tabItem.SettingString = JsonConvert.SerializeObject(json);
															}
														}														
														if(dict_hashCode_startUpParam.TryGetValue(item.GetHashCode(), out string startUpParam) && tabItem.SettingString != null)
														{
															var json = JsonConvert.DeserializeObject(tabItem.SettingString) as JObject;
															if(json != null)
															{
																json["WidgetStartUpParam"] = startUpParam;
																tabItem.SettingString = JsonConvert.SerializeObject(json);
															}														
														}														
													}
													catch (Exception ex)
													{
														CommonLogs.Error(this, ex);
													}													
												}
												#endregion

												#region 多語系分頁名稱
												// Custom headers and tab colours are kept in
												// per-window dictionaries. For a temporary widget
												// they are keyed by its RealContent, for any other
												// tab by the item itself, so the key used here has
												// to match the one used when they were stored.
												var tempWidget_langid = item as ITempWidget;	
												if (tempWidget_langid != null)
												{        
													// An empty custom header is not saved, so the tab
													// falls back to its default header.
													if (mdi_child.dict_customHeader.TryGetValue(tempWidget_langid.RealContent, out string customHeader) && !string.IsNullOrEmpty(customHeader))
													{
														tabItem.CustomHeader = customHeader;
													}
													if (mdi_child.dict_tabItemColorStatus.TryGetValue(tempWidget_langid.RealContent, out MdiChild.TabItemColorStatus tabItemColorStatus))
													{
														tabItem.ColorStatus = tabItemColorStatus;
													}																							
												}												
												else
												{    
													if (mdi_child.dict_customHeader.TryGetValue(item, out string customHeader) && !string.IsNullOrEmpty(customHeader))
													{
														tabItem.CustomHeader = customHeader;
													}
													if (mdi_child.dict_tabItemColorStatus.TryGetValue(item, out MdiChild.TabItemColorStatus tabItemColorStatus))
													{
														tabItem.ColorStatus = tabItemColorStatus;
													}				
												}
												#endregion
												// isTabSingleLine belongs to the window but is
												// copied onto every tab entry.
												tabItem.IsTabSingleLine = mdi_child.isTabSingleLine;
											}											
										}
									}
								}
							}
						}

						#region 浮動視窗
						// Detached windows come from the static MdiChild.list_all_detachWindow.
						// They are saved with screen coordinates from the floating window itself
						// and are marked IsDetach, so they can be placed apart from the docked
						// layout.
						if (MdiChild.list_all_detachWindow.Count > 0)
						{							
							var screenScale = Common.GetScreenScale();							
							foreach (var win in MdiChild.list_all_detachWindow)
							{						
								// A window is skipped when its MdiChild is set and IsPrepare is
								// true. Windows with no MdiChild, or one not yet prepared, are
								// saved from the first child of their own container.
								if ((win.MdiChild == null) || (!win.MdiChild.IsPrepare))
								{								
									if ((win.container != null) && (win.container.Children.Count > 0))
									{									
										// Only the first child of the detached window's container
										// is saved. A container holding a non-MdiChild first
										// element is skipped.
										MdiChild mdi_child = win.container.Children[0] as MdiChild;
										if (mdi_child != null)
										{	
											var list_MenuContext = mdi_child.Tag as List<MenuContext>;
											// The same Tag and tool-window filter as in the docked
											// pass applies here.
											if (list_MenuContext != null && !ToolWindowRegionTypes.Contains(list_MenuContext[0].RegionType.ToString()))
											{											
												var layoutSetting = new MdiChildSetting();
												// Both tests are on ActualHeight, so the branch runs
												// when the height is 100 or less. Such a size is
												// logged as invalid, and the width and height stored
												// in the first MenuContext are used instead. For
												// example, a height of 80 stores the menu context's
												// size, while a height of 300 stores 300 divided by
												// the scale.
												if((win.ActualHeight <= 160 && win.ActualHeight <= 100))
												{
													CommonLogs.Debug(this,"[DoSavePage] RegionType=" + list_MenuContext[0].RegionType + " win.ActualHeight=" + win.ActualHeight + " win.ActualWidth=" + win.ActualWidth +
													" ---> size 無效!!");
													layoutSetting.Height = (list_MenuContext[0].Height / screenScale);											
													layoutSetting.Width = (list_MenuContext[0].Width / screenScale); 	
												}										
												else
												{											
													layoutSetting.Height = (win.ActualHeight / screenScale);											
													layoutSetting.Width = (win.ActualWidth / screenScale); 			
												}										
												
												layoutSetting.MenuContextList = list_MenuContext.ToList();
												layoutSetting.WindowState = win.WindowState;
												layoutSetting.Topmost = mdi_child.Topmost;
												layoutSetting.AutoHideTitle = mdi_child.AutoHideTitle;
												layoutSetting.OriginalX = mdi_child.originalDimension.X / screenScale;
												layoutSetting.OriginalY = mdi_child.originalDimension.Y / screenScale;
												layoutSetting.OriginalHeight = mdi_child.originalDimension.Height / screenScale;
												layoutSetting.OriginalWidth = mdi_child.originalDimension.Width / screenScale;
												// Unlike the docked pass, the title is not checked
												// for null or empty before the lookup in
												// dict_StartUpParam.
												if(dict_StartUpParam.ContainsKey(mdi_child.Title))
												{
													layoutSetting.StartUpParam = dict_StartUpParam[mdi_child.Title];
												}
												// For a grouping child, GroupID is the hash code of
												// its grouping container, matching the docked pass.
												if (mdi_child.Grouping)
												{
													layoutSetting.GroupID = mdi_child.AddGroupingContainerFrameworkElement.GetHashCode();
												}
												// The detached entry records the floating window's
												// own Topmost separately from the MdiChild's Topmost
												// set above. No Z is assigned, and mix_index is not
												// advanced for detached windows.
												layoutSetting.IsDetach = true;
												layoutSetting.IsDetachTopmost = win.Topmost;
												// X and Y are the window's screen Left and Top. The
												// WindowNormal values keep the restore bounds, so a
												// window saved while maximized can return to its
												// normal size.
												layoutSetting.X = (win.Left / screenScale);
												layoutSetting.Y = (win.Top / screenScale);										
												layoutSetting.WindowNormalX = win.WindowNormalLeft / screenScale;
												layoutSetting.WindowNormalY = win.WindowNormalTop / screenScale;
												layoutSetting.WindowNormalHeight = win.WindowNormalHeight / screenScale;
												layoutSetting.WindowNormalWidth = win.WindowNormalWidth / screenScale;																								
												layoutSetting.IsGroupMdiChild = win.IsGroupDetachWindow;
												layoutSetting.DetachWindowGroupId = win.DetachWindowGroupId;
												layoutSetting.GroupColorIndex = win.GroupColorIndex;
												// As in the docked pass, a window without a tab
												// control saves SelectedIndex 0.
												if (mdi_child.PART_TabControl != null)
												{
													
													layoutSetting.SelectedIndex = mdi_child.PART_TabControl.SelectedIndex;
													
												}
												else
												{
													layoutSetting.SelectedIndex = 0;
												}

												CommonLogs.Debug(this,"[DoSavePage] RegionType=" + list_MenuContext[0].RegionType + " win.ActualHeight=" + win.ActualHeight + " win.ActualWidth=" + win.ActualWidth + 
												" scale=" + screenScale + " layoutSetting.Height=" + layoutSetting.Height + " layoutSetting.Width=" + layoutSetting.Width + 
												" layoutSetting.X=" + layoutSetting.X + " layoutSetting.Y=" + layoutSetting.Y);	

												// The entry is added to the page before its tabs,
												// and each tab setting is attached to it in the loop
												// below.
												config_setting.LayoutSettingCollection.Add(layoutSetting);
												// The tabs are built in the same stage order as in
												// the docked pass. The temporary-widget fallback
												// here has no Tuple or SymbolInfoBase branches and
												// does not merge a start-up parameter.
												foreach (FrameworkElement item in mdi_child.ItemsSource)
												{
													var tabItem = new TabItemSetting();									
													layoutSetting.SettingStringCollection.Add(tabItem);
													#region 	
													var tempWidget = item as ITempWidget;
													if (tempWidget != null)
													{		
														CommonLogs.Debug(this,"[DoSavePage] GetSettingString......2 start" + item.GetType());
														try
														{
															tabItem.SettingString = tempWidget.GetSettingString();
														}
														catch(Exception ex)
														{
															CommonLogs.Error(this, ex);
															tabItem.SettingString = "";
														}
														// If the widget returns an empty string or throws,
														// the fallback JSON holds the tab title under "Tag".
														// It adds symbol keys only when WidgetArgs is a
														// ClassTypeInfo or a List<ClassTypeInfo>, using the
														// same comma-joined format as in the docked pass.
														if (string.IsNullOrEmpty(tabItem.SettingString))
														{																													
															var setting = new JObject();
															setting["Tag"] = tempWidget.TabTitle; 
															if (tempWidget.WidgetArgs != null)
															{															
																var symbol_obj = tempWidget.WidgetArgs as ClassTypeInfo;
																if (symbol_obj != null)
																{										
																	var symbol_type = symbol_obj.SymbolType.ToString();
																	var exchange_type = symbol_obj.ExchangeInfo.Code;
																	var class_type = symbol_obj.Code;
																	setting["_SymbolType"] = symbol_type;
																	setting["_ExchangeInfoCode"] = exchange_type;
																	setting["_ClassTypeInfoCode"] = class_type;
																}
																else
																{
																	var ClassTypeInfos = tempWidget.WidgetArgs as List<ClassTypeInfo>;
																	if (ClassTypeInfos != null)
																	{
																		List<string> symbolList = new List<string>();
																		List<string> exchangeList = new List<string>();
																		List<string> classList = new List<string>();
																		foreach(var symbol_info in ClassTypeInfos)
																		{																								
																			var symbol_type = symbol_info.SymbolType.ToString();
																			var exchange_type = symbol_info.ExchangeInfo.Code;
																			var class_type = symbol_info.Code;
																			symbolList.Add(symbol_type);
																			exchangeList.Add(exchange_type);
																			classList.Add(class_type);
																		}
																		setting["_SymbolTypeList"] = string.Join(",", symbolList);
																		setting["_ExchangeInfoCodeList"] = string.Join(",", exchangeList);
																		setting["_ClassTypeInfoCodeList"] = string.Join(",", classList);
																	}
																}
															}
															tabItem.SettingString = JsonConvert.SerializeObject(setting); 																			
															CommonLogs.Debug(this,"[DoSavePage] GetSettingString......2 " + tabItem.SettingString); 
														}
													}
													#endregion	
													// The title is looked up by the MdiChild hash, as in
													// the docked pass, and is shared by every tab of
													// this window.
													var widgetTitle_in_mdichild = "";
													if(dict_mdichild_widgetTitle.ContainsKey(mdi_child.GetHashCode()))
													{
														widgetTitle_in_mdichild = dict_mdichild_widgetTitle[mdi_child.GetHashCode()];	
													}
													#region 
													// The item's own IMasterWidget string replaces the
													// fallback if it is non-empty. Otherwise the cached
													// dict_widget_settingString value is used.
													var masterWidget = item as IMasterWidget;
													if (masterWidget != null)
													{
														CommonLogs.Debug(this,"[DoSavePage] GetSettingString......4 start " + item.GetType());
														var settingString = "";
														try
														{
															settingString = masterWidget.GetSettingString();
														}
														catch(Exception ex)
														{
															CommonLogs.Error(this, ex);
															settingString = "";
														}
														if (!string.IsNullOrEmpty(settingString))
														{
															tabItem.SettingString = settingString;
														}							
														else
														{
															if (dict_widget_settingString.TryGetValue(masterWidget, out string value))
															{
																tabItem.SettingString = value;
															}					
														}
														CommonLogs.Debug(this,"[DoSavePage] GetSettingString......4 " + settingString); 
														// The filter list is read from MdiWindow only when
														// it is set, as in the docked pass.
														var list_filterAccount = masterWidget.MdiWindow != null ? masterWidget.MdiWindow.GetFilterAccount() : new List<string>();
														if (list_filterAccount.Count > 0)
														{
															layoutSetting.FilterAccountList = list_filterAccount.ToList();
														}
														
														try
														{
															//加入判斷
															if (!string.IsNullOrEmpty(widgetTitle_in_mdichild) && tabItem.SettingString != null)
															{
																var json = JsonConvert.DeserializeObject(tabItem.SettingString) as JObject;
																if(json != null)
																{
																	json["WidgetTitle"] = widgetTitle_in_mdichild;
																	tabItem.SettingString = JsonConvert.SerializeObject(json);
																}
															}														
															if(dict_hashCode_startUpParam.TryGetValue(item.GetHashCode(), out string startUpParam) && tabItem.SettingString != null)
															{
																var json = JsonConvert.DeserializeObject(tabItem.SettingString) as JObject;
																if(json != null)
																{
																	json["WidgetStartUpParam"] = startUpParam;
																	tabItem.SettingString = JsonConvert.SerializeObject(json);
																}															
															}															
														}
														catch(Exception ex)
														{
															CommonLogs.Error(this, ex);
														}
													}
													#endregion	
													
													#region 
													// This DataContext stage runs after the item stage,
													// so its non-empty result replaces the item's result
													// for this tab.
													var interfaceIMasterWidget = item.DataContext as IMasterWidget;
													if (interfaceIMasterWidget != null)
													{
														CommonLogs.Debug(this,"[DoSavePage] GetSettingString......6 start" + item.GetType());
														string settingString = "";
														try
														{
															settingString = interfaceIMasterWidget.GetSettingString();
														}
														catch(Exception ex)
														{
															CommonLogs.Error(this, ex);
															settingString = "";
														}
														if (!string.IsNullOrEmpty(settingString))
														{
															tabItem.SettingString = settingString;
														}							
														else
														{
															if (dict_widget_settingString.TryGetValue(interfaceIMasterWidget, out string value))
															{
																tabItem.SettingString = value;
															}					
														}
														CommonLogs.Debug(this,"[DoSavePage] GetSettingString......6 " + settingString); 
														var list_filterAccout = interfaceIMasterWidget.MdiWindow != null ? interfaceIMasterWidget.MdiWindow.GetFilterAccount() : new List<string>();
														if (list_filterAccout.Count > 0)
														{
															layoutSetting.FilterAccountList = list_filterAccout.ToList();
														}
														// Any exception from parsing or re-serializing is
														// logged, and the tab keeps its current
														// SettingString.
														try
														{
															//加入判斷
															if (!string.IsNullOrEmpty(widgetTitle_in_mdichild))
															{
																var json = JsonConvert.DeserializeObject(tabItem.SettingString) as JObject;
																if(json != null)
																{
																	json["WidgetTitle"] = widgetTitle_in_mdichild;
																	tabItem.SettingString = JsonConvert.SerializeObject(json);
																}
															}														
															if(dict_hashCode_startUpParam.TryGetValue(item.GetHashCode(), out string startUpParam))
															{
																var json = JsonConvert.DeserializeObject(tabItem.SettingString) as JObject;
																if(json != null)
																{
																	json["WidgetStartUpParam"] = startUpParam;
																	tabItem.SettingString = JsonConvert.SerializeObject(json);
																}															
															}															
														}
														catch (Exception ex)
														{
															CommonLogs.Error(this, ex);
														}												
													}
													#endregion	
													
													#region 多語系分頁名稱
													// Header and colour lookups use the same keys as in
													// the docked pass: RealContent for temporary
													// widgets, the item for all others.
													var tempWidget_langid = item as ITempWidget;
													if (tempWidget_langid != null)
													{        
														if (mdi_child.dict_customHeader.TryGetValue(tempWidget_langid.RealContent, out string customHeader) && !string.IsNullOrEmpty(customHeader))
														{
															tabItem.CustomHeader = customHeader;
														}
														if (mdi_child.dict_tabItemColorStatus.TryGetValue(tempWidget_langid.RealContent, out MdiChild.TabItemColorStatus tabItemColorStatus))
														{
															tabItem.ColorStatus = tabItemColorStatus;
														}																							
													}												
													else
													{    
														if (mdi_child.dict_customHeader.TryGetValue(item, out string customHeader) && !string.IsNullOrEmpty(customHeader))
														{
															tabItem.CustomHeader = customHeader;
														}	
														if (mdi_child.dict_tabItemColorStatus.TryGetValue(item, out MdiChild.TabItemColorStatus tabItemColorStatus))
														{
															tabItem.ColorStatus = tabItemColorStatus;
														}													
													}
													#endregion
													tabItem.IsTabSingleLine = mdi_child.isTabSingleLine;
												}
											}
										}
									}
								}
							}
						}
						#endregion

						#region 可編輯
						// IsAutoResize, the start region type and the window name are written
						// last, after both passes have filled LayoutSettingCollection.
						config_setting.IsAutoResize = PART_MdiContainer.IsAutoResize;
						config_setting.StartRegionType = start_regionType;
						config_setting.WindowName = pageName;

						// The page is stored under PAGE_FILE plus the name. Because the entire
						// settings object is written in one call, an exception in either pass
						// jumps past this line and nothing is saved for that call.
						ConfigStore.SavePublicConfig<MdiContainerSettings>(config_setting, PAGE_FILE + pageName);
						#endregion
						
						CommonLogs.Debug(this, "[DoSavePage] file=page_" + pageName); 
						
						#region 群組下單窗使用 
						// For a child window, the main window's title label and the window title
						// are set to the page name with every "_last" removed. For example,
						// "Orders_last" is shown as "Orders".
						if(isChildWindow)
						{
							(I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label).Content = pageName.Replace("_last", "");
							// Window.GetWindow(this) finds the window that hosts this control,
							// which is not necessarily thisWindow.
							Window.GetWindow(this).Title = pageName.Replace("_last", "");
							SetWindowTitle();
							// The published topic joins CHANGE_NAME, the full page name (including
							// any "_last" suffix) and this process's id, as in CHANGE_NAME +
							// "Orders_last,PID=1234". This lets listeners tell apart windows run
							// by different processes.
							TopicPublish(CHANGE_NAME + pageName + ",PID=" + Process.GetCurrentProcess().Id);  	
						}
						#endregion
						return;
					}
					catch(Exception ex)
					{
						// Any exception in the queued work is logged and not rethrown, so the
						// caller returns normally from Wait() whether or not the save succeeded.
						CommonLogs.Error(this,ex);
					}
					return;
				})).Wait();
		}
		#endregion
    }
}
