// Stand-in for the game's server: the players' marketplace (job I7), one for the whole world.
// Listings follow MarketplaceCatalog: the listing fee is taken when an item is listed (the items
// leave the bag), a buyer pays the full price and gets the items at once, the seller is told
// (STCMarketplace_SoldNotify) and collects the price less the sale cut from "Sell Listings". An
// active listing can be cancelled and an expired one reclaimed: the items come back. Browse shows
// the other players' active listings, filtered by the item's name. A listing and the gold paid
// (fee, price) count for quests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        /// <summary>Every listing not yet cancelled, reclaimed or collected, oldest first.</summary>
        public readonly List<GdbMarketplaceListing> MarketListings = new List<GdbMarketplaceListing>();

        /// <summary>Marks the active listings whose time is up as expired.</summary>
        private void ExpireListings()
        {
            DateTime now = DateTime.UtcNow;
            foreach (GdbMarketplaceListing l in MarketListings)
                if (l.status == MarketplaceCatalog.StatusActive && CommonUtility.ParseStringISO8601ToDateTime(l.expires_at) <= now)
                    l.status = MarketplaceCatalog.StatusExpired;
        }

        private List<GdbMarketplaceListing> ListingsOf(string username)
        {
            ExpireListings();
            return MarketListings.Where(l => string.Equals(l.seller_playername, username, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static string ItemName(string type, int spriteId)
            => CommonSettings.GetInventoryItemBySpriteId(type, spriteId)?.Name ?? "";

        void On(ServerSession s, CTSMarketplace_Browse p)
        {
            if (s.Account == null) return;
            ExpireListings();
            string search = (p.search ?? "").Trim();
            List<GdbMarketplaceListing> found = MarketListings
                .Where(l => l.status == MarketplaceCatalog.StatusActive && !string.Equals(l.seller_playername, s.Username, StringComparison.OrdinalIgnoreCase))
                .Where(l => search.Length == 0 || ItemName(l.item_type, l.item_sprite_id).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
            int pageSize = p.pageSize > 0 ? p.pageSize : 40;
            int page = Math.Max(0, p.page);
            s.Send(new STCMarketplace_Browse { listings = found.Skip(page * pageSize).Take(pageSize).ToArray(), totalCount = found.Count, page = page });
        }

        void On(ServerSession s, CTSMarketplace_MyListings p)
        {
            if (s.IsGuest) return;
            List<GdbMarketplaceListing> mine = ListingsOf(s.Username);
            s.Send(new STCMarketplace_MyListings { listings = mine.ToArray(), usedSlots = mine.Count, maxSlots = MarketplaceCatalog.GetMaxSlotsPerPlayer(s.Account.Level) });
        }

        void On(ServerSession s, CTSMarketplace_CreateListing p)
        {
            if (s.IsGuest) return;
            ServerAccount a = s.Account;
            int days = MarketplaceCatalog.NormalizeDurationDays(p.durationDays);
            int fee = MarketplaceCatalog.ComputeListingFee(p.unitPrice, p.quantity, days);
            string error = p.quantity <= 0 || p.unitPrice <= 0 ? "Invalid quantity or price"
                : CommonSettings.GetInventoryItemBySpriteId(p.itemType, p.itemSpriteId) == null || CountItems(a, p.itemType, p.itemSpriteId) < p.quantity ? "Not enough items"
                : ListingsOf(a.Username).Count >= MarketplaceCatalog.GetMaxSlotsPerPlayer(a.Level) ? "No free listing slot"
                : a.Money < fee ? "Not enough gold for the listing fee" : null;
            if (error != null)
            {
                s.Send(new STCMarketplace_CreateListing { success = false, error = error, moneyLeft = a.Money });
                return;
            }
            TryRemoveItems(s, p.itemType, p.itemSpriteId, p.quantity);
            a.Money -= fee;
            ReportQuestEvent(s, QuestObjectiveType.SpendMoney, "", fee);
            DateTime now = DateTime.UtcNow;
            var listing = new GdbMarketplaceListing
            {
                uuid = Guid.NewGuid().ToString(),
                seller_playername = a.Username,
                item_type = p.itemType,
                item_sprite_id = p.itemSpriteId,
                item_metadata = p.itemMetadata ?? "",
                quantity = p.quantity,
                unit_price = p.unitPrice,
                duration_days = days,
                listing_fee_paid = fee,
                status = MarketplaceCatalog.StatusActive,
                listed_at = CommonUtility.ConvertDateTimeToISO8601String(now),
                expires_at = CommonUtility.ConvertDateTimeToISO8601String(now.AddDays(days)),
                sold_at = "",
                buyer_playername = "",
            };
            MarketListings.Add(listing);
            Log(a.Username + " listed " + p.quantity + " x " + ItemName(p.itemType, p.itemSpriteId) + " at " + p.unitPrice + "g (fee " + fee + "g)");
            s.Send(new STCMarketplace_CreateListing { success = true, error = "", listing = listing, moneyLeft = a.Money, listingFeePaid = fee });
            ReportQuestEvent(s, QuestObjectiveType.ListMarketplaceItem, p.itemSpriteId.ToString());
        }

        void On(ServerSession s, CTSMarketplace_Buy p)
        {
            if (s.IsGuest) return;
            ServerAccount a = s.Account;
            ExpireListings();
            GdbMarketplaceListing l = MarketListings.FirstOrDefault(x => x.uuid == p.listingUuid);
            long price = l == null ? 0 : (long)l.unit_price * l.quantity;
            string error = l == null || l.status != MarketplaceCatalog.StatusActive ? "This listing is no longer available"
                : string.Equals(l.seller_playername, a.Username, StringComparison.OrdinalIgnoreCase) ? "You can't buy your own listing"
                : a.Money < price ? "Not enough gold" : null;
            if (error != null)
            {
                s.Send(new STCMarketplace_Buy { success = false, error = error, moneyLeft = a.Money });
                return;
            }
            a.Money -= (int)price;
            ReportQuestEvent(s, QuestObjectiveType.SpendMoney, "", (int)price);
            GrantItems(s, new[] { new SkChestGain { Type = l.item_type, Value = l.item_sprite_id.ToString(), Quantity = l.quantity, Metadata = l.item_metadata } });
            l.status = MarketplaceCatalog.StatusSold;
            l.buyer_playername = a.Username;
            l.sold_at = CommonUtility.ConvertDateTimeToISO8601String(DateTime.UtcNow);
            Log(a.Username + " bought " + l.quantity + " x " + ItemName(l.item_type, l.item_sprite_id) + " from " + l.seller_playername + " for " + price + "g");
            s.Send(new STCMarketplace_Buy { success = true, error = "", listing = l, moneyLeft = a.Money });
            ServerSession seller = FindOpenSession(l.seller_playername);
            seller?.Send(new STCMarketplace_SoldNotify { listing = l, moneyReceived = MarketplaceCatalog.ComputeSellerPayout(l.unit_price, l.quantity), moneyLeft = seller.Account.Money });
        }

        void On(ServerSession s, CTSMarketplace_CancelOrReclaim p)
        {
            if (s.IsGuest) return;
            ServerAccount a = s.Account;
            GdbMarketplaceListing l = ListingsOf(a.Username).FirstOrDefault(x => x.uuid == p.listingUuid);
            if (l == null)
            {
                s.Send(new STCMarketplace_CancelOrReclaim { success = false, error = "No such listing", moneyLeft = a.Money });
                return;
            }
            MarketListings.Remove(l);
            int received = 0;
            if (l.status == MarketplaceCatalog.StatusSold)
            {
                received = MarketplaceCatalog.ComputeSellerPayout(l.unit_price, l.quantity);
                a.Money += received;
            }
            else
            {
                l.status = l.status == MarketplaceCatalog.StatusExpired ? MarketplaceCatalog.StatusReclaimed : MarketplaceCatalog.StatusCancelled;
                GrantItems(s, new[] { new SkChestGain { Type = l.item_type, Value = l.item_sprite_id.ToString(), Quantity = l.quantity, Metadata = l.item_metadata } });
            }
            Log(a.Username + (received > 0 ? " collected " + received + "g for " : " took back ") + l.quantity + " x " + ItemName(l.item_type, l.item_sprite_id));
            s.Send(new STCMarketplace_CancelOrReclaim { success = true, error = "", listing = l, moneyReceived = received, moneyLeft = a.Money });
        }
    }
}
