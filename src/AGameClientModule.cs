/*
 * Pushes server response data into the shared ZalmeNo.Settings model and its events for a game
 * client. OnResponseHandler is the per-response entry point: it applies balances and then any game
 * event. Subclasses call the protected helpers to store settings, jackpots and a logo flag.
 * Balances are kept per place under keys built from the place number, with a stored offset added
 * to the server value.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf.Collections;
using log4net;
using SolreTec.Common.SystemSrc;
using ZalmeNo.Internal.Proto.CubeGames;
using ZalmeNo.Utils;

namespace SolreTec.Common.Internal.Client
{
    public abstract class AGameClientModule
    {
        public virtual void OnResponseHandler(PClientResponse res)
        {
            // Balances are applied before the event is raised, so OnGameEvent handlers read the
            // updated balance keys.
            UpdateBalance(res.Balances);
            UpdateEvents(res.Event);
        }

        protected virtual void UpdateInfo(string rtp, string valueFormat, string lang)
        {
            GameUtils.UpdateDeviceInfo(rtp);

            var savedRtp = ZalmeNo.Settings.Model.GetString("RTP", null);
            // A restart is requested only when the stored and incoming values are both non-empty
            // and differ, so a first or empty value never triggers it.
            if (!string.IsNullOrEmpty(savedRtp) && !string.IsNullOrEmpty(rtp) && savedRtp != rtp)
            {
                ZalmeNo.Settings.Invoke("OnPilotEvent", new PPilotEvent
                {
                    Restart = new PPilotEventRestart()
                });
            }

            ZalmeNo.Settings.Model.Set("ValueFormat", valueFormat);
            GameUtils.UpdateLang(lang);
        }

        protected void UpdateJackpot(List<PEventJackpot> jps)
        {
            // Aggregate needs at least one element, hence the count check before joining the
            // name:value pairs.
            if (jps.Count > 0)
            {
                Log.Debug(
                    $"<color=green>OnJackpot:({jps.Count})</color>{jps.Select(item => $"{item.JackpotName}:{item.Accumulate}").Aggregate((a, b) => a + ", " + b)}");
            }
            else
            {
                Log.Debug($"<color=green>OnJackpot EMPTY</color>");
            }

            ZalmeNo.Settings.Model?.Set("Jackpots", jps);
        }

        protected void UpdateFlags(bool disableLogo)
        {
            // With no config yet, the data is created with the flag. Otherwise the config is saved
            // only when the flag actually changes.
            if (StellarConfig.Instance.StellarConfigData == null)
            {
                StellarConfig.Instance.CreateData(new StellarConfigData()
                {
                    DisableLogoFlag = disableLogo,
                });
            }
            else if (StellarConfig.Instance.StellarConfigData.DisableLogoFlag != disableLogo)
            {
                StellarConfig.Instance.StellarConfigData.DisableLogoFlag = disableLogo;
                StellarConfig.Instance.Save();
            }
        }

        protected void UpdateBalance(RepeatedField<PBalance> balances)
        {
            foreach (PBalance b in balances)
            {
                try
                {
                    ZalmeNo.Settings.Model.Set($"P{b.Place}Currency", b.Currency);
                    ZalmeNo.Settings.Model.SilentSet($"P{b.Place}BalanceReal", (long)b.Value);
                    var offsetValue = ZalmeNo.Settings.Model.GetLong($"P{b.Place}BalanceOffset", 0L);
                    // Example: Value 100 with offset -150 gives -50. The offset becomes -150 -
                    // (-50) = -100, OnP{n}WinOffset gets 50, and the shown balance is 100 - 100 =
                    // 0. A set WinOffsetBlock flag leaves a negative sum as it is.
                    var resValue = (long)b.Value + offsetValue;
                    if (resValue < 0 && !ZalmeNo.Settings.Model.GetBool($"P{b.Place}WinOffsetBlock", false))
                    {
                        ZalmeNo.Settings.Model.Set($"P{b.Place}BalanceOffset", offsetValue - resValue);
                        ZalmeNo.Settings.Model.EventManager.Invoke($"OnP{b.Place}WinOffset", System.Math.Abs(resValue));
                    }
                    ZalmeNo.Settings.Model.Set($"P{b.Place}Balance",
                        (long)b.Value + ZalmeNo.Settings.Model.GetLong($"P{b.Place}BalanceOffset", 0L));
                }
                catch (System.Exception e)
                {
                    // A failure on one place is logged, and the loop goes on with the next
                    // balance.
                    Log.Error($"Balance Update Error [{e}, {e.StackTrace}] for {b}");
                }
            }
        }

        protected void UpdateEvents(PGameEvent gameEvent)
        {
            if (gameEvent == null)
                return;

            ZalmeNo.Settings.Invoke("OnGameEvent", gameEvent);
        }

        protected ILog Log = LogManager.GetLogger("GAME");
    }
}
