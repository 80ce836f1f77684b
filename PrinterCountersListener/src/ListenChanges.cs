/*
 * Receives streamed Firebase change events for one site and turns them into printer and client
 * actions on the static Program class. OnNext picks a handler by TableName. "RefreshPrinter"
 * events carry a boolean keyed by a printer MAC or "ALL" and start printer refreshes.
 * "UpdateClient" events carry a string keyed by a command name, parsed as a boolean where needed,
 * and drive the site lock status, settings, version updates and printer add, delete and restore.
 * Both handlers write the shared Program.state field, and most actions are skipped while
 * Program.GetSiteStatus() returns true.
 */
using Firebase;
using Firebase.Streaming;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace PrinterCountersListener
{
    /// <summary>
    /// Observer for one subscription; SiteKey and TableName must be set before events arrive, since
    /// every handler reads them and TableName alone picks the handler.
    /// </summary>
    public class ListenChanges<T> : IObserver<FirebaseEvent<T>>
    {
        public string SiteKey { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// Reads and writes the static MACS field, so assigning it on one instance replaces the
        /// dictionary for every instance of the same closed generic type. ListenChanges&lt;bool&gt;
        /// and ListenChanges&lt;string&gt; each have their own copy.
        /// </summary>
        public Dictionary<string, bool> MacAddresses
        {
            get { return MACS; }
            set { MACS = value; }
        }
        private static Dictionary<string, bool> MACS = new Dictionary<string, bool>();
        /// <summary>
        /// Only logs; the observer does nothing else when the stream ends.
        /// </summary>
        public void OnCompleted()
        {
            Program.AddToLog("ListenChanges Completed.");
        }

        /// <summary>
        /// Only logs the exception; the observer does nothing else when the stream fails.
        /// </summary>
        public void OnError(Exception error)
        {
            Program.AddToLog("ListenChanges Error: " + error);
        }

        public void OnNext(FirebaseEvent<T> obj)
        {
            Program.AddToLog("OnNext >> SiteKey = " + this.SiteKey);
            // Matching is exact and case-sensitive; any other TableName only gets the log line
            // above and the event is ignored.
            switch (this.TableName)
            {
                case "RefreshPrinter":
                    OnNext_RefreshPrinter(obj);
                    break;

                case "UpdateClient":
                    OnNext_UpdateClient(obj);
                    break;
            }
        }

        private void OnNext_RefreshPrinter(FirebaseEvent<T> obj)
        {
            try
            {
                // While GetSiteStatus() is true, the event is dropped before any logging or state
                // change.
                if (Program.GetSiteStatus()) { return; }
                 Program.AddToLog("OnNext_RefreshPrinter");
                Program.AddToLog("OnNext_RefreshPrinter >> TableName = " + this.TableName);
                Program.AddToLog("OnNext_RefreshPrinter >> Data.Key = " + obj.Key);
                Program.AddToLog("OnNext_RefreshPrinter >> Data.Object = " + obj.Object.ToString());
                // The value is read as a boolean only when T is bool; for any other T, _isVal
                // stays false, so every insert or update falls into the else branch at the DELETE
                // log.
                Boolean _isVal = false;
                if (typeof(T) == typeof(Boolean))
                {
                    _isVal = Convert.ToBoolean(obj.Object);
                }
                if (obj.EventType == FirebaseEventType.InsertOrUpdate)
                {
                    // State is set to Ready on every insert or update, before the value is
                    // checked.
                    Program.state = Program.State.Ready;
                    if (_isVal)
                    {
                        Program.AddToLog(this.TableName + ".[INSERT] ::: SiteKey = " + this.SiteKey + " >>> PrinterMAC = " + obj.Key);
                        Program.AddToLog(TableName + ".Printer " + obj.Key + " was refreshed.");

                        // Comparison is case-insensitive, so a key of "all" or "All" also
                        // refreshes every printer.
                        if (obj.Key.ToUpper() == "ALL")
                        {
                            // Both the ALL path and the single-printer path run only when
                            // CheckRunFunction allows the named function. SetSiteInProgress is
                            // called before RefreshAllPrinters.
                            if (Program.CheckRunFunction("RefreshAllPrinters"))
                            {
                                Program.SetSiteInProgress(this.SiteKey);
                                Program.RefreshAllPrinters();
                            }
                        }
                        else
                        {
                            // The key is treated as a printer MAC and mapped to an IP, which is
                            // then used both for the counter read and for UpdatePrinters.
                            var printerIP = Program.GetPrinterIPByMac(obj.Key);
                            bool tstCounters = Program.GetPrinterCounterByIP(printerIP);
                            // The single key is wrapped in an array because ClearRefreshedPrinters
                            // takes a list of printers; it runs before the CheckRunFunction gate,
                            // so it happens even when UpdatePrinters is not allowed.
                            List<string> _printers = new List<string>();
                            _printers.Add(obj.Key);
                            Program.ClearRefreshedPrinters(this.SiteKey, _printers.ToArray());
                            if (Program.CheckRunFunction("UpdatePrinters"))
                            {
                                Program.SetPrinterInProgress(obj.Key);
                                Program.UpdatePrinters(printerIP);
                            }
                        }
                    }
                    else
                    {
                        // Reached when an insert or update carries false, or when T is not bool;
                        // only a log line is written.
                        Program.AddToLog(this.TableName + ".[DELETE] ::: All Printers was DELETED from[RefreshPrinter] table.");
                    }
                }
                else
                if (obj.EventType == FirebaseEventType.Delete)
                {
                    if (_isVal)
                    {
                        Program.AddToLog(this.TableName + ".[DELETE] ::: SiteKey = " + this.SiteKey + " >>> PrinterMAC = " + obj.Key);
                    }
                    else
                    {
                        Program.AddToLog(this.TableName + ".[DELETE] ::: Printer was DELETED from [RefreshPrinter] table.");
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure in this handler is logged by stack trace only, and the event is
                // dropped.
                Program.AddToLog(ex.StackTrace.ToString());
            }
            
        }

        private void OnNext_UpdateClient(FirebaseEvent<T> obj)
        {
            try
            {
                Program.AddToLog("OnNext_UpdateClient");
                Program.AddToLog("OnNext_UpdateClient >> TableName = " + this.TableName);
                Program.AddToLog("OnNext_UpdateClient >> Data.Key = " + obj.Key);
                // A null Object is allowed here: the value logs are skipped, and _objVal stays
                // empty further down.
                if (obj.Object != null)
                {
                    Program.AddToLog("OnNext_UpdateClient >> Data.Object = " + obj.Object.ToString());
                    Program.AddToLog("OnNext_UpdateClient >> obj.EventType = " + obj.EventType.ToString());
                }
                // For T of string, Boolean.TryParse gives true only for "true" in any letter case,
                // with optional surrounding whitespace; "1", "yes" or null all leave _isVal false.
                // For any other T, _objVal stays "" and no command branch below can run.
                Boolean _isVal = false;
                string _objVal = "";
                if (typeof(T) == typeof(System.String))
                {
                    if (obj.Object != null)
                    {
                        _objVal = obj.Object.ToString();
                    }
                    Boolean.TryParse(_objVal, out _isVal);
                }
                if (obj.EventType == FirebaseEventType.InsertOrUpdate)
                {
                    // Ready is set on every insert or update, even for unknown keys or empty
                    // values.
                    Program.state = Program.State.Ready;
                    // An empty or null value skips every key branch and goes to the else branch
                    // with the DELETE log instead.
                    if (!string.IsNullOrEmpty(_objVal) )
                    {
                        Program.AddToLog(this.TableName + ".[INSERT] ::: SiteKey = " + this.SiteKey + " >>> Key = " + obj.Key + " >>> Val = " + _objVal);
                        // Keys are matched exactly and case-sensitively; a key with no branch only
                        // gets the INSERT log line above.
                        if (obj.Key == "Locked")
                        {
                            try
                            {
                                // Any value that does not parse as true unlocks the site, so
                                // "false" and "abc" both call SetSiteStatus("0").
                                if (_isVal)
                                {
                                    Program.AddToLog("Site is Locked Locked**********");
                                    Program.AddToLog(obj.Key);
                                    Program.AddToLog(_objVal);
                                    Program.AddToLog(this.SiteKey);
                                    Program.SetSiteStatus("1");
                                    Program.state = Program.State.Ready;
                                }
                                else
                                {
                                    Program.AddToLog("Site is Locked Unlocked**********");
                                    Program.AddToLog(obj.Key);
                                    Program.AddToLog(_objVal);
                                    Program.AddToLog(this.SiteKey);
                                    Program.SetSiteStatus("0");
                                    Program.state = Program.State.Ready;
                                }
                            }
                            catch (Exception ex)
                            {
                                Program.AddToLog("ReadSignal " + ex.Source.ToString());
                            }
                        }
                        else if (obj.Key == "ReadSignal")
                        {
                            try
                            {
                                // Only a true value acts. Ready is set before the site status
                                // check, so a locked site still leaves the state Ready when the
                                // branch returns early.
                                if (_isVal)
                                {
                                    Program.state = Program.State.Ready;
                                    Program.AddToLog("ReadSignal**********");
                                    Program.AddToLog(obj.Key);
                                    Program.AddToLog(_objVal);
                                    Program.AddToLog(this.SiteKey);
                                    if (Program.GetSiteStatus()) { return; }
                                    if (!Program.ReadSignal("ReadSignal", this.SiteKey))
                                        Program.AddToLog("Failed to set ReadSignal.");
                                }
                            }
                            catch (Exception ex)
                            {
                                Program.AddToLog("ReadSignal " + ex.Source.ToString());
                            }
                        }
                        else if (obj.Key == "GetLog")
                        {
                            try
                            {
                                // Only logs and sets Ready; no log is sent anywhere from here.
                                Program.AddToLog("GetLog....");
                                Program.state = Program.State.Ready;
                            }
                            catch (Exception ex)
                            {
                                Program.AddToLog("GetLog " + ex.Source.ToString());
                            }
                        }

                        else if (obj.Key == "VersionKey")
                        {
                            try
                            {
                                Program.AddToLog(obj.Key);
                                Program.AddToLog("SiteKey::" + this.SiteKey);
                                Program.AddToLog("VersionKey::" + _objVal);
                                Program.state = Program.State.Ready;
                                // The raw string value is passed as the version, with no boolean
                                // parse and no site status check, so it runs even while
                                // GetSiteStatus() is true.
                                if (!Program.Update2NewVersion(this.SiteKey, _objVal))
                                    Program.AddToLog("Failed to set VersionKey.");
                            }
                            catch (Exception ex)
                            {
                                Program.AddToLog("VersionKey " + ex.Source.ToString());
                            }
                        }
                        else if (obj.Key == "RefreshSettings")
                        {
                            try
                            {
                                // The value's content is ignored here. The call runs only when the
                                // site status check passes and CheckRunFunction allows
                                // "UpdateSettings"; a false result is logged.
                                Program.state = Program.State.Ready;
                                Program.AddToLog(obj.Key);
                                Program.AddToLog(_objVal);
                                Program.AddToLog(this.SiteKey);
                                if (Program.GetSiteStatus()) { return; }
                                if (Program.CheckRunFunction("UpdateSettings"))
                                    if (!Program.UpdateSettings("RefreshSettings", this.SiteKey))
                                        Program.AddToLog("Failed to set RefreshSettings.");
                            }
                            catch (Exception ex)
                            {
                                Program.AddToLog("RefreshSettings " + ex.Source.ToString());
                            }
                        }
                        else if (obj.Key == "Command")
                        {
                            // Only logs the command text; nothing is executed.
                            Program.state = Program.State.Ready;
                            Program.AddToLog("Run Command: " + _objVal);
                        }
                        else if (obj.Key == "ServerAlive")
                        {
                            try
                            {
                                // This is the only branch that can set RestartListener: it does so
                                // when CheckUncheckServerAlive returns false or throws. A false
                                // value, or a true value while GetSiteStatus() is true, just
                                // leaves the state Ready.
                                if (_isVal)
                                {
                                    if (Program.GetSiteStatus()) { Program.state = Program.State.Ready; return; }
                                    if (Program.CheckUncheckServerAlive(this.SiteKey, "UncheckServerAlive"))
                                    {
                                        Program.AddToLog("* * * Listen To Server is Alive Sucessfuly. * * *");
                                        Program.state = Program.State.Ready;
                                    }
                                    else
                                    {
                                        Program.AddToLog("Failed to set CheckServerAlive.");
                                        Program.state = Program.State.RestartListener;
                                    }
                                }
                                else
                                {
                                    Program.state = Program.State.Ready;
                                }
                            }
                            catch (Exception ex)
                            {
                                Program.AddToLog("ServerAlive " + ex.Source.ToString());
                                Program.state = Program.State.RestartListener;
                            }
                        }
                        else if (obj.Key == "DeletePrinters")
                        {
                            // Delete, restore and add share DeleteRestorePrinters and differ only
                            // by the marker string; the value is passed verbatim and is not parsed
                            // as a boolean. State is set Ready before the site status check and
                            // again after the call.
                            try
                            {
                                Program.AddToLog("DeletePrinters**********");
                                Program.AddToLog(obj.Key);
                                Program.AddToLog(_objVal);
                                Program.AddToLog(this.SiteKey);
                                Program.state = Program.State.Ready;
                                if (Program.GetSiteStatus()) { return; }
                                Program.DeleteRestorePrinters("_DELETEPRINTERS_", _objVal, this.SiteKey);
                                Program.state = Program.State.Ready;
                            }
                            catch (Exception ex)
                            {
                                Program.AddToLog("_DELETEPRINTERS_ " + ex.Source.ToString());
                            }
                        }
                        else if (obj.Key == "RestorePrinters")
                        {
                            try
                            {
                                // Same flow as DeletePrinters, with the restore marker.
                                Program.AddToLog("RestorePrinters**********");
                                Program.AddToLog(obj.Key);
                                Program.AddToLog(_objVal);
                                Program.AddToLog(this.SiteKey);
                                Program.state = Program.State.Ready;
                                if (Program.GetSiteStatus()) { return; }
                                Program.DeleteRestorePrinters("_RESTOREPRINTERS_", _objVal, this.SiteKey);
                                Program.state = Program.State.Ready;
                            }
                            catch (Exception ex)
                            {
                                Program.AddToLog("_RESTOREPRINTERS_ " + ex.Source.ToString());
                            }
                        }
                        else if (obj.Key == "AddPrinters")
                        {
                            try
                            {
                                // Same flow as DeletePrinters, with the add marker; Ready is set
                                // before the logging here.
                                Program.state = Program.State.Ready;
                                Program.AddToLog(obj.Key);
                                Program.AddToLog(_objVal);
                                Program.AddToLog(this.SiteKey);
                                Program.AddToLog("AddPrinters**********");
                                if (Program.GetSiteStatus()) { return; }
                                Program.DeleteRestorePrinters("_ADDPRINTERS_", _objVal, this.SiteKey);
                                Program.state = Program.State.Ready;
                            }
                            catch (Exception ex)
                            {
                                Program.AddToLog("_ADDPRINTERS_ " + ex.Source.ToString());
                            }
                        }
                    }
                    else
                    {
                        // Reached for inserts or updates with an empty or null value, or when T is
                        // not string; only the log line runs.
                        Program.AddToLog(this.TableName + ".[DELETE] ::: All Printers was DELETED from table.");
                    }
                }
                else
                if (obj.EventType == FirebaseEventType.Delete)
                {
                    // For a delete, _isVal is true only if the removed value parsed as true;
                    // either way only a log line is written.
                    if (_isVal)
                    {
                        Program.AddToLog(this.TableName + ".[DELETE] ::: SiteKey = " + this.SiteKey + " >>> Key = " + obj.Key + " >>> Val = " + _objVal);
                    }
                    else
                    {
                        Program.AddToLog(this.TableName + ".[DELETE] ::: DELETED from [" + this.TableName + "] table.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-key try blocks, such as a null Object on a delete with
                // T of string, are logged by stack trace only. The per-key catches log just
                // ex.Source.
                Program.AddToLog(ex.StackTrace.ToString());
            }

        }
    }
}
