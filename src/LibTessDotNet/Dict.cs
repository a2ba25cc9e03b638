/*
 * Keeps values in a sorted circular doubly linked list, ordered by a less-or-equal test the caller
 * supplies. A sentinel head with a null key marks both ends. Insert and Find scan linearly, while
 * Remove unlinks a node in constant time.
 */
namespace LibTessDotNet
{
    public class Dict<TValue> where TValue : class
    {
        public delegate bool LessOrEqual(TValue lhs, TValue rhs);

        public class Node
        {
            internal TValue _key;
            internal Node _prev;
            internal Node _next;

            public TValue Key { get { return _key; } }
            public Node Prev { get { return _prev; } }
            public Node Next { get { return _next; } }
        }

        private LessOrEqual _leq;
        private Node _head;

        public Dict(LessOrEqual leq)
        {
            _leq = leq;

            // The sentinel points to itself, so an empty list needs no null checks, and the scans
            // stop when they reach its null key.
            _head = new Node();
            _head._prev = _head;
            _head._next = _head;
        }

        public Node Insert(TValue key)
        {
            return InsertBefore(_head, key);
        }

        /// <summary>
        /// Walks backward from node to the first key that is less than or equal to the new one, or
        /// to the head, and links the new node after it, so equal keys go after the existing ones.
        /// Inserting 5 into 2, 4, 7 from the head steps back past 7, stops at 4, and links 5 after
        /// 4.
        /// </summary>
        public Node InsertBefore(Node node, TValue key)
        {
            do
            {
                node = node._prev;
            } while (node._key != null && !_leq(node._key, key));

            Node newNode = new Node();
            newNode._key = key;
            newNode._next = node._next;
            node._next._prev = newNode;
            newNode._prev = node;
            node._next = newNode;

            return newNode;
        }

        /// <summary>
        /// Returns the first node whose key is greater than or equal to key, or the head with its
        /// null Key if there is none.
        /// </summary>
        public Node Find(TValue key)
        {
            Node node = _head;

            do
            {
                node = node._next;
            } while (node._key != null && !_leq(key, node._key));

            return node;
        }

        /// <summary>
        /// Returns the head itself when the list is empty, and its Key is then null.
        /// </summary>
        public Node Min()
        {
            return _head._next;
        }

        /// <summary>
        /// The removed node keeps its own links.
        /// </summary>
        public void Remove(Node node)
        {
            node._next._prev = node._prev;
            node._prev._next = node._next;
        }
    }
}
