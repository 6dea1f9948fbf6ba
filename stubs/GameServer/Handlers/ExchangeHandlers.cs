// Stand-in for the game's server: a trade between two players (/exchange, job I8).
// Each CTSCommerce_SendExchangeOfferToPlayer carries the whole trade as its sender sees it (its
// own offer and flags as "Sender", the other player's as "Dest"); the client reads an incoming
// offer the same way, so the server forwards it mirrored (the two sides swapped). When a state has
// both players accepting and neither declining, the server checks that each still holds what it
// offers, moves the items and money, and sends that final state to both (each client applies the
// trade on its side when it reads it). A trade that no longer holds goes back to both as cancelled.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameServerState
    {
        void On(ServerSession s, CTSCommerce_SendExchangeOfferToPlayer p)
        {
            if (s.IsGuest) return;
            ServerSession other = FindOpenSession(p.playerNameDestOffer);
            if (other == null || other == s || other.IsGuest)
            {
                Log(s + ": exchange with " + p.playerNameDestOffer + " refused (not online)");
                return;
            }
            var state = new STCCommerce_SendExchangeOfferToPlayer
            {
                playerNameSenderOffer = s.Username,
                playerNameDestOffer = other.Username,
                itemsSenderOffer = p.itemsSenderOffer ?? new GdbCharacterInventoryItem[0],
                itemsDestOffer = p.itemsDestOffer ?? new GdbCharacterInventoryItem[0],
                moneySenderOffer = p.moneySenderOffer,
                moneyDestOffer = p.moneyDestOffer,
                isSenderAcceptingCurrentOffer = p.isSenderAcceptingCurrentOffer,
                isSenderDecliningCurrentOffer = p.isSenderDecliningCurrentOffer,
                isDestAcceptingCurrentOffer = p.isDestAcceptingCurrentOffer,
                isDestDecliningCurrentOffer = p.isDestDecliningCurrentOffer,
            };
            bool agreed = state.isSenderAcceptingCurrentOffer && state.isDestAcceptingCurrentOffer
                && !state.isSenderDecliningCurrentOffer && !state.isDestDecliningCurrentOffer;
            if (!agreed)
            {
                other.Send(Mirror(state));
                return;
            }
            if (!CanGive(s.Account, state.itemsSenderOffer, state.moneySenderOffer) || !CanGive(other.Account, state.itemsDestOffer, state.moneyDestOffer))
            {
                Log(s.Username + " and " + other.Username + ": exchange refused (an offer is no longer held)");
                state.isSenderAcceptingCurrentOffer = state.isDestAcceptingCurrentOffer = false;
                state.isSenderDecliningCurrentOffer = true;
                s.Send(state);
                other.Send(Mirror(state));
                return;
            }
            Give(s, other, state.itemsSenderOffer, state.moneySenderOffer);
            Give(other, s, state.itemsDestOffer, state.moneyDestOffer);
            Log(s.Username + " and " + other.Username + " exchanged " + Describe(state.itemsSenderOffer, state.moneySenderOffer) + " for " + Describe(state.itemsDestOffer, state.moneyDestOffer));
            s.Send(state);
            other.Send(Mirror(state));
        }

        /// <summary>The same trade as the other player sees it.</summary>
        private static STCCommerce_SendExchangeOfferToPlayer Mirror(STCCommerce_SendExchangeOfferToPlayer x)
        {
            return new STCCommerce_SendExchangeOfferToPlayer
            {
                playerNameSenderOffer = x.playerNameDestOffer,
                playerNameDestOffer = x.playerNameSenderOffer,
                itemsSenderOffer = x.itemsDestOffer,
                itemsDestOffer = x.itemsSenderOffer,
                moneySenderOffer = x.moneyDestOffer,
                moneyDestOffer = x.moneySenderOffer,
                isSenderAcceptingCurrentOffer = x.isDestAcceptingCurrentOffer,
                isSenderDecliningCurrentOffer = x.isDestDecliningCurrentOffer,
                isDestAcceptingCurrentOffer = x.isSenderAcceptingCurrentOffer,
                isDestDecliningCurrentOffer = x.isSenderDecliningCurrentOffer,
            };
        }

        private static bool CanGive(ServerAccount a, GdbCharacterInventoryItem[] items, int money)
        {
            if (money < 0 || a.Money < money) return false;
            return items.Where(i => i != null).GroupBy(i => (i.type, i.sprite_id))
                .All(g => CountItems(a, g.Key.type, g.Key.sprite_id) >= g.Sum(i => i.quantity));
        }

        private void Give(ServerSession from, ServerSession to, GdbCharacterInventoryItem[] items, int money)
        {
            from.Account.Money -= money;
            to.Account.Money += money;
            foreach (GdbCharacterInventoryItem i in items.Where(i => i != null && i.quantity > 0))
            {
                TryRemoveItems(from, i.type, i.sprite_id, i.quantity);
                GrantItems(to, new[] { new SkChestGain { Type = i.type, Value = i.sprite_id.ToString(), Quantity = i.quantity, Metadata = i.metadata ?? "" } });
            }
        }

        private static string Describe(IEnumerable<GdbCharacterInventoryItem> items, int money)
            => string.Join(", ", items.Where(i => i != null).Select(i => i.quantity + " x " + ItemName(i.type, i.sprite_id)).Append(money + "g"));
    }
}
