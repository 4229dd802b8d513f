/*
 * Weighted random picker in which each entry holds a value and a ticket count. A draw chooses an
 * entry with probability proportional to its tickets. Every method that adds, removes or changes
 * entries keeps a running ticket total in step with the list, and TryDraw uses that total as the
 * range of the random number. Entries built from a list of values start with one ticket each.
 */
using UnityEngine;
using System.Collections.Generic;

using Melbetix.Unity.Debug;

public class Lottery<T>
{
    public class Item
    {
        public T Value;
        public int Tickets;
    }

    private int _totalTickets;
    private LinkedList<Item> _items;
    
    public Lottery(params T[] items)
    {
        Construct(items);
    }
    
    public Lottery(IEnumerable<T> items)
    {
        Construct(items);
    }
    
    /// <summary>
    /// Copies each entry into a new Item, so ticket changes in either lottery do not affect the
    /// other.
    /// </summary>
    public Lottery(Lottery<T> other)
    {
        _items = new LinkedList<Item>();
        foreach (Item item in other._items)
        {
            _items.AddLast(new Item()
                           {
                                   Value = item.Value,
                                   Tickets = item.Tickets
                           });
        }
        _totalTickets = other._totalTickets;
    }
    
    public int Count
    {
        get
        {
            return _items.Count;
        }
    }

    public int TotalTickets
    {
        get
        {
            return _totalTickets;
        }
    }

    public IEnumerable<Item> EachItem
    {
        get
        {
            foreach (Item item in _items)
            {
                yield return item;
            }
        }
    }

    /// <summary>
    /// Zero or negative counts are ignored, so every stored entry has at least one ticket. The same
    /// value added twice becomes two separate entries.
    /// </summary>
    public void Add(T item, int tickets)
    {
        if (tickets > 0)
        {
            _totalTickets += tickets;
            _items.AddLast(new Item()
                           {
                                   Value = item,
                                   Tickets = tickets
                           });
        }
    }
    
    public delegate bool LotteryItemFilter(T item);
    
    /// <summary>
    /// Keeps only the entries for which func returns true, subtracting the removed tickets from the
    /// total.
    /// </summary>
    public void Filter(LotteryItemFilter func)
    {
        var item = _items.First;
        LinkedListNode<Item> next;
        while (item != null)
        {
            next = item.Next;
            if (func(item.Value.Value) == false)
            {
                _totalTickets -= item.Value.Tickets;
                _items.Remove(item);
            }

            item = next;
        }
    }

    public bool TryDraw(out T result, bool removeTicket = false)
    {
        if (_totalTickets <= 0)
        {
            result = default(T);
            return false;
        }

        // Random.Range with ints excludes the upper bound, giving 0 to total-1. With A holding 2
        // tickets and B holding 3, a roll of 3 skips A because 0+2 > 3 is false. B then wins
        // because 2+3 > 3.
        int randomTicket = UnityEngine.Random.Range(0, _totalTickets);
        int checkTicket = 0;
        for (var node = _items.First; node != null; node = node.Next)
        {
            var item = node.Value;

            if (checkTicket + item.Tickets > randomTicket)
            {
                // Removing a ticket lowers that entry's odds for later draws, and the entry is
                // dropped once it has none left.
                if (removeTicket)
                {
                    node.Value.Tickets--;
                    _totalTickets--;
                    if (node.Value.Tickets <= 0)
                    {
                        _items.Remove(node);
                    }
                }
                result = item.Value;
                return true;
            }

            checkTicket += item.Tickets;
        }

        result = default(T);
        return false;
    }

    /// <summary>
    /// Returns default(T) both when nothing can be drawn and when the drawn value is itself
    /// default.
    /// </summary>
    public T Draw(bool removeTicket = false)
    {
        T result;
        if (TryDraw(out result, removeTicket))
        {
            return result;
        }

        return default(T);
    }

    /// <summary>
    /// Removes only the first entry whose value equals item, along with all of its tickets.
    /// </summary>
    public void Drop(T item)
    {
        foreach (var itemInCollection in _items)
        {
            if (object.Equals(itemInCollection.Value, item))
            {
                _totalTickets -= itemInCollection.Tickets;
                _items.Remove(itemInCollection);
                break;
            }
        }
    }

    public void Clear()
    {
        _totalTickets = 0;
        _items.Clear();
    }

    private void Construct(IEnumerable<T> items)
    {
        _items = new LinkedList<Item>();
        _totalTickets = 0;
        foreach (T item in items)
        {
            _items.AddLast(new Item()
                           {
                        		Value = item,
                        		Tickets = 1
                        	});
            ++_totalTickets;
        }
    }
}
