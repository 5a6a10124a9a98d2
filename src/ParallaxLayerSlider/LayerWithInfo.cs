/*
 * A serializable entry pairing a layer with its scroll ratio and a per-second horizontal drift.
 */
using System;

namespace Telreto.ParallaxLayerSlider
{
    [Serializable]
    public class LayerWithInfo
    {
        public Layer Layer;
        public float MovementRatio;
        public float AutoMovement;

        public LayerWithInfo(Layer layer, float movementRatio)
        {
            Layer = layer;
            MovementRatio = movementRatio;
            AutoMovement = 0f;
        }
    }
}
