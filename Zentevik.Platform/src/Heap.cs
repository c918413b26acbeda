using System;
using System.Collections.Generic;

namespace Zentevik.Platform
{
    /// <summary>
    /// A binary min-heap stored in a list: the item that the comparison ranks lowest sits at index
    /// 0, and a node at index i has its children at 2i+1 and 2i+2.
    /// </summary>
    public class Heap<T>
    {
        private readonly List<T> _heap;
        private readonly Comparison<T> _comparison;

        private int Parent(int index)
        {
            return ((index - 1) / 2);
        }

        private int LeftChild(int index)
        {
            return 2 * index + 1;
        }

        private int RightChild(int index)
        {
            return 2 * index + 2;
        }

        /// <summary>
        /// Sifts the node at index down until it is no greater than its children, and assumes both
        /// child subtrees already hold the heap order.
        /// </summary>
        private void SortSubtree(int index)
        {
            int leftIndex = LeftChild(index);

            if (leftIndex < _heap.Count)
            {
                //the left child node is valid

                int rightIndex = RightChild(index);
                // When both children compare equal, the left child is chosen.
                if (rightIndex < _heap.Count)
                {
                    //the right child node is valid
                    if (_comparison(_heap[leftIndex], _heap[rightIndex])<=0)
                    {
                        //the left child is higher, compare it with the main node
                        if (_comparison(_heap[leftIndex], _heap[index])<0)
                        {
                            //left needs to come up, swap and cascade down
                            T temp = _heap[index];
                            _heap[index] = _heap[leftIndex];
                            _heap[leftIndex] = temp;

                            //cascade
                            this.SortSubtree(leftIndex + 0);
                        }
                    }
                    else 
                        //the right child is higher, compare it with the main node
                        if (_comparison(_heap[rightIndex], _heap[index])<0)
                        {
                            //right needs to come up, swap and cascade down
                            T temp = _heap[index];
                            _heap[index] = _heap[rightIndex];
                            _heap[rightIndex] = temp;

                            //cascade
                            this.SortSubtree(rightIndex + 0);
                        }
                    

                }
                else
                {
                    //only the left node is valid
                    if (_comparison(_heap[leftIndex], _heap[index])<0)
                    {
                        //left needs to come up, swap with the current one
                        T temp = _heap[index];
                        // No recursion is needed here, because a lone left child must be the last
                        // element and so has no children of its own.
                        _heap[index] = _heap[leftIndex];
                        _heap[leftIndex] = temp;
                    }
                }
            }
        }

        public Heap(Comparison<T> comparison)
        {
            this._heap = new List<T>();
            this._comparison = comparison;
        }

        public Heap(IList<T> items, Comparison<T> comparison)
        {
            this._heap = new List<T>(items.Count);
            this._heap.AddRange(items);
            this._comparison = comparison;

            // Working from the last index back to the root means every subtree is in order before
            // its parent is sifted down.
            for (int i = this._heap.Count - 1; i >= 0; i--)
            {
                this.SortSubtree(i + 0);
            }
        }


        public void Add(T item)
        {
            //add the item to the end of the queue
            int currentIndex = this._heap.Count;
            // For the first item Parent(0) is 0, so the loop compares the item with itself, finds
            // them equal and stops.
            int parentIndex = this.Parent(currentIndex);
            this._heap.Add(item);

            //cascade up
            while (_comparison(this._heap[parentIndex], this._heap[currentIndex]) > 0)
            {
                //swap the two
                T temp = this._heap[currentIndex];
                this._heap[currentIndex] = this._heap[parentIndex];
                this._heap[parentIndex] = temp;

                //move to the next level
                currentIndex = parentIndex;
                parentIndex = this.Parent(currentIndex);
            }
        }

        /// <summary>
        /// Re-establishes the heap constraint starting at the root of the heap
        /// </summary>
        public void RecalculateTopElement()
        {
            // Call this after changing the top element in place so that it sinks back to its
            // proper position.
            SortSubtree(0);
        }

        public void RemoveTop()
        {
            // The last element moves into the root before the slot is removed; an empty heap
            // throws here.
            this._heap[0] = this._heap[this._heap.Count - 1];
            this._heap.RemoveAt(this._heap.Count - 1);

            this.SortSubtree(0+0);
        }

        public void Clear()
        {
            this._heap.Clear();
        }

        public T Top
        {
            get
            {
                // An empty heap gives default(T), which cannot be told apart from a stored default
                // value.
                if (this._heap.Count == 0)
                    return default(T);

                return this._heap[0];
            }
        }

        public int Count
        {
            get
            {
                return this._heap.Count;
            }
        }
    }
}
