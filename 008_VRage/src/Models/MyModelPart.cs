/*
 * Pairs a model with a placement matrix. The one-argument constructor uses the identity matrix,
 * and ToString shows the model's asset name or "<null>" when no model is set.
 */
using VRageMath;

namespace VRage.Models
{
    public struct MyModelPart
    {
        public IMyModel Model;
        public Matrix Matrix;

        public MyModelPart(IMyModel model)
        {
            this = new MyModelPart();
            Model = model;
            Matrix = Matrix.Identity;
        }

        public MyModelPart(IMyModel model, Matrix matrix)
        {
            Model = model;
            Matrix = matrix;
        }

        public override string ToString()
        {
            if (Model == null)
                return "<null>";
            return Model.AssetName;
        }
    }
}
