/*
 * Checks the passport model in memory, with no files or servers involved. It covers activation
 * keys stored per function or per bundle of functions, and how a lookup chooses among bundles. It
 * also covers expiry flags on keys and vip info, licence comparison, and JSON output.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenvitor.CommUtilities.Passport;

namespace Zenvitor.CommUtilities.Tests
{
    public class PassportTests
    {
        private static PassportActivateKeyInfo Key(string key, int remainDays)
        {
            return new PassportActivateKeyInfo { activate_key = key, remain_days = remainDays };
        }

        [Fact]
        public void ActivationKeysByFunctionAndBundle()
        {
            PassportInfo info = new PassportInfo();
            info.SetActivateKey("record", Key("direct", 3));
            // A bundle key is stored under the bundle name and covers each function code in the
            // array.
            info.SetActivateKey("bundle-a", Key("a", 20), new[] { "edit", "convert" });
            info.SetActivateKey("bundle-b", Key("b", 40), new[] { "edit" });

            Assert.Equal("direct", info.GetActivateKey("record").activate_key);
            PassportActivateKeyInfo edit = info.GetActivateKey("edit");
            // edit is in both bundles, and the 40-day key from bundle-b beats the 20-day one. The
            // returned key carries edit as its function_code.
            Assert.Equal("b", edit.activate_key);
            Assert.Equal("edit", edit.function_code);
            Assert.Equal("a", info.GetActivateKey("convert").activate_key);
            Assert.Null(info.GetActivateKey("unknown"));

            // A bundle key with 0 remaining days is not chosen, so burn resolves to null.
            info.SetActivateKey("bundle-c", Key("c", 0), new[] { "burn" });
            Assert.Null(info.GetActivateKey("burn"));

            info.RemoveActivateInfo("bundle-b");
            Assert.False(info.activate_key_bundles.ContainsKey("bundle-b"));
            // With bundle-b removed, edit falls back to the only remaining bundle that covers it.
            Assert.Equal("a", info.GetActivateKey("edit").activate_key);

            info.app_vip_info.license_type = "vip";
            info.ResetInfo();
            Assert.Equal("vip", info.app_vip_info.license_type);
            // ResetInfo is expected to keep the vip licence type and the three stored key entries.
            Assert.Equal(3, info.activate_key_infos.Count);
        }

        [Fact]
        public void ActivateKeyStateCopiesAndJson()
        {
            PassportActivateKeyInfo key = Key("K-1", 5);
            key.function_code = "record";
            // 5 remaining days gives will_expire 1, while 10 leaves it 0.
            Assert.Equal(1, key.will_expire);
            Assert.Equal(0, Key("x", 10).will_expire);
            Assert.False(key.is_expired);
            key.is_activated = -2;
            Assert.True(key.is_expired);

            Assert.Equal("K-1", key.ToPostPair()["activate_key"]);
            Assert.Equal("record", key.ToPostPair()["function_code"]);

            // Clone gives an independent object, so changing the copy leaves the original key
            // untouched.
            PassportActivateKeyInfo copy = (PassportActivateKeyInfo)key.Clone();
            copy.activate_key = "K-2";
            Assert.Equal("K-1", key.activate_key);
            Assert.Equal("K-1", (string)JObject.Parse(key.ToString())["activate_key"]);
        }

        [Fact]
        public void LicenceComparisonAndExpiry()
        {
            PassportInfo lifetime = new PassportInfo();
            lifetime.license_info.passport_license_type = "lifetime";
            PassportInfo longer = new PassportInfo();
            longer.license_info.remain_days = 30;
            PassportInfo shorter = new PassportInfo();
            shorter.license_info.remain_days = 3;

            // A lifetime licence outranks any day count; otherwise more remain_days wins. The
            // result is 1 when the first argument ranks higher and -1 when the second does.
            Assert.Equal(1, PassportInfo.CompareLicenseInfo(ref lifetime, ref longer));
            Assert.Equal(-1, PassportInfo.CompareLicenseInfo(ref longer, ref lifetime));
            Assert.Equal(1, PassportInfo.CompareLicenseInfo(ref longer, ref shorter));
            Assert.Equal(-1, PassportInfo.CompareLicenseInfo(ref shorter, ref longer));
            PassportInfo missing = null;
            // A null first argument ranks lower and is replaced with a new PassportInfo through
            // the ref.
            Assert.Equal(-1, PassportInfo.CompareLicenseInfo(ref missing, ref longer));
            Assert.NotNull(missing);

            PassportLicenseInfo licence = new PassportLicenseInfo();
            licence.expire_date = "2030-02-03 10:00:00";
            // A parseable expire_date is stored as a short date in the current culture, dropping
            // the time. Text that cannot be parsed is kept unchanged.
            Assert.Equal(new DateTime(2030, 2, 3).ToShortDateString(), licence.expire_date);
            licence.expire_date = "never";
            Assert.Equal("never", licence.expire_date);

            PassportAppVipInfo vip = new PassportAppVipInfo();
            vip.vip_expired_time = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd");
            // vip_is_expired stays true while vip_activated is false, even with a date 30 days
            // ahead. Once activated, only a past date makes it true.
            Assert.True(vip.vip_is_expired);
            vip.vip_activated = true;
            Assert.False(vip.vip_is_expired);
            vip.vip_expired_time = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            Assert.True(vip.vip_is_expired);
            Assert.Equal(vip.vip_expired_time, (string)JObject.Parse(vip.ToString())["vip_expired_time"]);
        }
    }
}
