/*
 * Groups several Block cells into one piece that moves, rotates and changes owner or solidity as a
 * unit. The first cell in the list is the rotation pivot, and owner and solidity are read from
 * that cell alone, which holds because the setters write the same value to every cell.
 */
using System.Collections.Generic;
using TetrisClient.Controller;

namespace TetrisClient.Blocks
{
	class ComplexBlock : IBlock, IMoveable
	{
        private readonly List<Block> _blocks;
		private readonly Block _rotateAxis;

        public ComplexBlock(List<Block> blocks)
        {
            _blocks = blocks;
			// The list must not be empty; indexing it here throws otherwise, and its first cell
			// stays the fixed rotation pivot.
			_rotateAxis = _blocks[0];
        }

		public void Move(Directions direction)
		{
			foreach (Block block in _blocks)
			{
				block.Move(direction);
			}
		}

		public void Rotate()
		{
			foreach (Block block in _blocks)
			{
				block.RotateAroundAxis(_rotateAxis.PosX, _rotateAxis.PosY);
			}
		}

		public void UnRotate()
		{
			foreach (Block block in _blocks)
			{
				block.UnRotateAroundAxis(_rotateAxis.PosX, _rotateAxis.PosY);
			}
		}

		public Block[] GetBlocks()
		{
			return _blocks.ToArray();
        }

		public Player GetOwner()
		{
			return _blocks[0].Owner;
		}

		public void SetOwner(Player owner)
		{
			foreach (IBlock block in _blocks)
			{
				block.SetOwner(owner);
			}
		}

		public bool IsSolid()
		{
			return _blocks[0].IsSolid();
		}

		public void SetSolid(bool solid)
		{
			foreach (IBlock block in _blocks)
			{
				block.SetSolid(solid);
			}
		}
	}
}
