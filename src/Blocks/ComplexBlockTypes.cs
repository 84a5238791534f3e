/*
 * Builds a random four-cell piece from one of seven fixed shapes. GetRandomBlock picks an enum
 * value uniformly from a shared Random, GenerateBlock lists that shape's cell coordinates, and the
 * list is wrapped in a ComplexBlock.
 */
using System;
using System.Collections.Generic;

namespace TetrisClient.Blocks
{
    public static class ComplexBlockTypes
    {
	    /// <summary>
	    /// Shared across all calls, so every piece is drawn from one random sequence.
	    /// </summary>
	    private static readonly Random Rand = new Random();

	    public static IBlock GetRandomBlock()
	    {
		    var types = (ComplexBlockType[]) Enum.GetValues(typeof (ComplexBlockType));
		    // Next excludes its upper bound, so with seven shapes the index runs from 0 to 6 and
		    // every shape can be picked.
		    ComplexBlockType type = types[Rand.Next(0, types.Length)];

		    return new ComplexBlock(GenerateBlock(type));
	    }

	    /// <summary>
	    /// Each case adds the pivot cell first, because ComplexBlock rotates around the first
	    /// entry; for Line, ShapeT and ShapeL the pivot is the middle one of the three cells whose
	    /// first coordinate is 0.
	    /// </summary>
	    private static List<Block> GenerateBlock(ComplexBlockType type)
	    {
			var blocks = new List<Block>();
		    switch (type)
		    {
				case ComplexBlockType.Line:
					blocks.Add(new Block(0,1));
					blocks.Add(new Block(0,0));
					blocks.Add(new Block(0, 2));
					blocks.Add(new Block(0, 3));
				    break;
				case ComplexBlockType.ShapeT:
					blocks.Add(new Block(0, 1));
					blocks.Add(new Block(0, 0));
					blocks.Add(new Block(0, 2));
					blocks.Add(new Block(1, 1));
				    break;
				case ComplexBlockType.ShapeL:
					blocks.Add(new Block(0, 1));
					blocks.Add(new Block(0, 0));
					blocks.Add(new Block(0, 2));
					blocks.Add(new Block(1, 2));
				    break;
				case ComplexBlockType.ShapeLReversed:
					blocks.Add(new Block(1, 1));
					blocks.Add(new Block(1, 0));
					blocks.Add(new Block(1, 2));
					blocks.Add(new Block(0, 2));
				    break;
				case ComplexBlockType.Square:
					blocks.Add(new Block(0, 0));
					blocks.Add(new Block(0, 1));
					blocks.Add(new Block(1, 0));
					blocks.Add(new Block(1, 1));
				    break;
				case ComplexBlockType.ShapeS:
					blocks.Add(new Block(0, 1));
					blocks.Add(new Block(0, 2));
					blocks.Add(new Block(1, 0));
					blocks.Add(new Block(1, 1));
				    break;
				case ComplexBlockType.ShapeSReversed:
					blocks.Add(new Block(1, 1));
					blocks.Add(new Block(0, 1));
					blocks.Add(new Block(1, 2));
					blocks.Add(new Block(0, 0));
				    break;
		    }
		    return blocks;
	    }

	    private enum ComplexBlockType
	    {
		    ShapeL,
		    ShapeLReversed,
		    ShapeT,
		    ShapeS,
		    ShapeSReversed,
		    Square,
		    Line
	    }
    }
}
