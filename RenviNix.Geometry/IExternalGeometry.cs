/*
 * Declares pluggable geometry operations: plane projection of vectors, self-intersection tests,
 * and profile intersection, subtraction and union.
 */
namespace RenviNix.Geometry
{
	public interface IExternalGeometry
  {
    Vector3d OrthoProject(Vector3d vector, Vector3d planeNormal);

    bool IsSelfIntersecting(Ring ring);

    bool IsSelfIntersecting(Profile profile);

    Profile IntersectWith(Profile lhs, Profile rhs);

    Profile SubtractProfile(Profile lhs, Profile rhs);

    Profile UnionWith(Profile lhs, Profile rhs);
  }
}
