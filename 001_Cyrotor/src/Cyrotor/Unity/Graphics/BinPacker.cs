/*
 * Packs rectangles into a fixed area using a binary tree of free regions. Each insert walks the
 * tree depth first, right branch before down branch, takes the first empty node big enough, and
 * splits it into a region right of the slot as tall as the slot and a region below spanning the
 * node's full width; the slot then gets the node's corner through SetPosition. Slots are never
 * removed, and Grow resizes the tree in place so later inserts see the extra space.
 */
namespace Cyrotor.Unity.Graphics
{
    using System.Collections.Generic;
    using UnityEngine;

    public class BinPacker<Slot> where Slot : IBinPackerSlot
    {
        private readonly Node root;

        public BinPacker(uint width, uint height)
        {
            this.root = new Node(0, 0, width, height);
        }

        /// <summary>
        /// Returns false when the slot fits nowhere; its position is then not set.
        /// </summary>
        public bool Add(IBinPackerSlot slot)
        {
            return this.TryInsert(slot);
        }

        /// <summary>
        /// Stops at the first slot that does not fit; slots placed before it keep their positions
        /// and the rest are not tried.
        /// </summary>
        public bool AddRange(System.Collections.IEnumerable slots)
        {
            foreach (IBinPackerSlot slot in slots)
            {
                if (!this.Add(slot))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// newWidth and newHeight must not be smaller than the space already used, or the unsigned
        /// subtractions in GrowNode wrap around.
        /// </summary>
        public void Grow(uint newWidth, uint newHeight)
        {
            GrowNode(root, newWidth, newHeight);
        }

        private void GrowNode(Node node, uint newWidth, uint newHeight)
        {
            if (node.Filled)
            {
                // Equals the width of the slot placed here, since the right child holds the
                // remaining width: 100 - 70 = 30 in the example below.
                uint diffWidth = node.Width - node.Right.Width;
                uint rightHeight = node.Right.Height;

                node.Width = newWidth;
                node.Height = newHeight;

                // Growing the example to 200×80: the right child becomes 200 - 30 = 170 wide and
                // keeps height 20, and the down child becomes 200 wide and 80 - 20 = 60 tall.
                this.GrowNode(node.Right, newWidth - diffWidth, rightHeight);
                this.GrowNode(node.Down, newWidth, newHeight - rightHeight);
            }
            else
            {
                node.Width = newWidth;
                node.Height = newHeight;
            }
        }
        private bool TryInsert(IBinPackerSlot slot)
        {
            // Fails without changing the tree when no empty node is large enough.
            Node node = this.FindNode(this.root, slot);

            if (node != null)
            {
                this.Assign(slot, node);
                return true;
            }

            return false;
        }

        private void Assign(IBinPackerSlot slot, Node node)
        {
            node.Filled = true;
            // Example: a 100×50 node at (0,0) given a 30×20 slot gets a right node at (30,0) sized
            // 70×20 and a down node at (0,20) sized 100×30.
            node.Right = new Node(node.X + slot.Width, node.Y, node.Width - slot.Width, slot.Height);
            node.Down = new Node(node.X, node.Y + slot.Height, node.Width, node.Height - slot.Height);
            slot.SetPosition(node.X, node.Y);
        }

        /// <summary>
        /// Filled nodes only lead to their children; empty nodes are leaves tested for fit. A slot
        /// that fits exactly leaves zero-sized children, which later accept only zero-sized slots.
        /// </summary>
        private Node FindNode(Node node, IBinPackerSlot slot)
        {
            Node returnValue = null;

            if (node.Filled)
            {
                returnValue = this.FindNode(node.Right, slot);

                if (returnValue == null)
                {
                    returnValue = this.FindNode(node.Down, slot);
                }
            }
            else if (slot.Width <= node.Width &&
                       slot.Height <= node.Height)
            {
                returnValue = node;
            }

            return returnValue;
        }

        /// <summary>
        /// A region of the packing area, empty until a slot is assigned, after which Right and Down
        /// hold the two leftover regions; X and Y never change, and Grow changes only sizes.
        /// </summary>
        private class Node
        {
            public readonly uint X;

            public readonly uint Y;

            public uint Width;

            public uint Height;

            public bool Filled;

            public Node Down;

            public Node Right;

            public Node(uint x, uint y, uint width, uint height)
            {
                X = x;
                Y = y;

                Width = width;
                Height = height;
            }
        }
    }
}
