/*
 * Turns a subclass's indexed list of value-and-ticket entries into a lottery, draws one value and
 * stores it under the given slot of a GenerationSelection.
 */
using UnityEngine;
using Melbetix.Unity.ProjectileSystem;

namespace Melbetix.SuperLucky.LevelGeneration
{
    /// <summary> Use in the socket selection slot to randomize what data is applied to a placeable object. </summary>
    public abstract class TypedSocketDataRandomizer : SocketDataRandomizer
    {
        public interface IHaveAValueAndTicketCount
        {
            object GetValue();

            int GetTickets();
        }

        public override void Randomize(GenerationSelection selection, string slot)
        {
            selection.SetSlotData(slot, GetRandomItem());
        }

        public object GetRandomItem()
        {
            // A fresh lottery is built on each call, so draws are independent. Entries with zero
            // or negative tickets are left out, so an entry with 0 tickets is never chosen.
            Lottery<object> itemLottery = new Lottery<object>();

            for(int i = 0; i < GetItemCount(); i++)
            {
                var item = GetItem(i);

                if(item.GetTickets() > 0)
                    itemLottery.Add(item.GetValue(), item.GetTickets());
            }

            return itemLottery.Draw();
        }

        protected abstract int GetItemCount();
        protected abstract IHaveAValueAndTicketCount GetItem(int index);
    }
}
