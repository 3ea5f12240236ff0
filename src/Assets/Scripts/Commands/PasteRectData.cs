/*
 * Holds one pasted rect, its pixel colors and two mapping delegates; the constructor stores each
 * argument as given.
 */
using UnityEngine;
using System;

namespace ValbeVan
{
  public class PasteRectData
  {
    public Func<IntVector2, IntRect, IntVector2> pixelFunc;
    /// <summary>
    /// Same shape as MoveRectData's moveFunc, which the move commands call with the total move
    /// amount to get that rect's offset.
    /// </summary>
    public Func<IntVector2, IntVector2> moveFunc;
    public IntRect rect;
    public Color32[] pixels;

    public PasteRectData(Func<IntVector2, IntRect, IntVector2> pixelFunc, Func<IntVector2, IntVector2> moveFunc, IntRect rect, Color32[] pixels)
    {
      this.pixelFunc = pixelFunc;
      this.moveFunc = moveFunc;
      this.rect = rect;
      this.pixels = pixels;
    }
  }
}
