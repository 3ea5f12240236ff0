using System;
using Newtonsoft.Json;
using UnityEngine;

namespace ValbeVan
{
    /// <summary>
    /// Contains a lambda function to do the move, and the rect to move
    /// </summary>
    public class MoveRectData
    {
        /// <summary>
        /// The proper move function. We store them in this class so that we can do shape-agnostic moves later, when we need to
        /// </summary>
        public Func<IntVector2, IntVector2> moveFunc;

        /// <summary>
        /// The rect that contains ALL the pixels, both filled and unfilled
        /// </summary>
        public IntRect rect;

        /// <summary>
        /// Both arguments are stored unchecked. moveFunc maps one position to another, so the same
        /// data can drive a move for any shape.
        /// </summary>
        public MoveRectData(Func<IntVector2, IntVector2> moveFunc, IntRect rect)
        {
            this.moveFunc = moveFunc;
            this.rect = rect;
        }
    }
}
