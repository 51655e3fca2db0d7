/*
 * Checks that SecureData keeps items separately for each slot under one scope, host and app token.
 * A new instance on the same slot reads back what another instance wrote, DeleteAll clears every
 * item of that slot, and a different slot keeps its own values.
 */
using System;
using Intuit.Spc.Authorization;
using Intuit.Spc.Authorization.Internal;
using Xunit;

namespace ObviLio.Tests
{
    public class SecureDataTests
    {
        [Fact]
        public void ItemsAreReadBackPerSlotAndDeletedTogether()
        {
            // A fresh app token gives this test stored items of its own that start empty.
            string appToken = "app" + Guid.NewGuid().ToString("N");
            var written = new SecureData(DataStorageScope.PerUserLocalSystem, "identity.example", appToken, 0);
            var otherSlot = new SecureData(DataStorageScope.PerUserLocalSystem, "identity.example", appToken, 1);
            DateTime end = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            written.Username = "pat";
            written.RefreshTokenValidEndDateTime = end;
            otherSlot.Username = "lee";

            var read = new SecureData(DataStorageScope.PerUserLocalSystem, "identity.example", appToken, 0);
            Assert.Equal("pat", read.Username);
            Assert.Equal(end, read.RefreshTokenValidEndDateTime);
            // No access token was written, so none is reported.
            Assert.False(read.HasAccessToken);

            read.DeleteAll();

            // The instance that wrote the values sees the deletion made through another instance,
            // so each property is read from storage rather than held by the instance.
            Assert.False(written.HasUsername);
            Assert.Null(written.RefreshTokenValidEndDateTime);
            Assert.Equal("lee", otherSlot.Username);
            // Slot 1 is cleared too, so nothing is left in storage after the test.
            otherSlot.DeleteAll();
        }
    }
}
