namespace MXFExport
{
  /// <summary>
  /// A 4x4 matrix for row vectors: Transform(v) is v times the matrix, so the last row is the
  /// translation and Multiply(a, b) applies a first, then b.
  /// </summary>
  public class Matrix4
  {
    float[,] m_m = new float[4, 4];

    Matrix4()
    {
    }

    /// <summary>
    /// A uniform scale.
    /// </summary>
    public Matrix4( float scale )
    {
      m_m[0, 0] = m_m[1, 1] = m_m[2, 2] = scale;
      m_m[3, 3] = 1;
    }

    /// <summary>
    /// A move by the translation.
    /// </summary>
    public Matrix4( Vector4 translation )
      : this( new Vector4( 1, 0, 0 ), new Vector4( 0, 1, 0 ), new Vector4( 0, 0, 1 ), translation )
    {
    }

    /// <summary>
    /// Maps a frame's local coordinates to world: the rows are its axes and its origin.
    /// </summary>
    public Matrix4( Vector4 xAxis, Vector4 yAxis, Vector4 zAxis, Vector4 origin )
    {
      Vector4[] rows = { xAxis, yAxis, zAxis, origin };
      for ( int r = 0; r < 4; r++ )
      {
        m_m[r, 0] = rows[r].X;
        m_m[r, 1] = rows[r].Y;
        m_m[r, 2] = rows[r].Z;
      }
      m_m[3, 3] = 1;
    }

    public static Matrix4 Multiply( Matrix4 a, Matrix4 b )
    {
      Matrix4 product = new Matrix4();
      for ( int r = 0; r < 4; r++ )
      {
        for ( int c = 0; c < 4; c++ )
        {
          for ( int k = 0; k < 4; k++ )
          {
            product.m_m[r, c] += a.m_m[r, k] * b.m_m[k, c];
          }
        }
      }
      return product;
    }

    public Vector4 Transform( Vector4 v )
    {
      float[] p = { v.X, v.Y, v.Z, v.W };
      float[] result = new float[4];
      for ( int c = 0; c < 4; c++ )
      {
        for ( int k = 0; k < 4; k++ )
        {
          result[c] += p[k] * m_m[k, c];
        }
      }
      return new Vector4( result[0], result[1], result[2] );
    }

    /// <summary>
    /// Gauss-Jordan elimination with partial pivoting, in double precision.
    /// </summary>
    public Matrix4 Inverse()
    {
      double[,] a = new double[4, 8];
      for ( int r = 0; r < 4; r++ )
      {
        for ( int c = 0; c < 4; c++ )
        {
          a[r, c] = m_m[r, c];
        }
        a[r, r + 4] = 1;
      }

      for ( int col = 0; col < 4; col++ )
      {
        int pivot = col;
        for ( int r = col + 1; r < 4; r++ )
        {
          if ( System.Math.Abs( a[r, col] ) > System.Math.Abs( a[pivot, col] ) )
          {
            pivot = r;
          }
        }
        for ( int c = 0; c < 8; c++ )
        {
          double swap = a[col, c];
          a[col, c] = a[pivot, c];
          a[pivot, c] = swap;
        }

        double scale = a[col, col];
        for ( int c = 0; c < 8; c++ )
        {
          a[col, c] /= scale;
        }
        for ( int r = 0; r < 4; r++ )
        {
          double factor = a[r, col];
          if ( r != col && factor != 0 )
          {
            for ( int c = 0; c < 8; c++ )
            {
              a[r, c] -= factor * a[col, c];
            }
          }
        }
      }

      Matrix4 inverse = new Matrix4();
      for ( int r = 0; r < 4; r++ )
      {
        for ( int c = 0; c < 4; c++ )
        {
          inverse.m_m[r, c] = (float)a[r, c + 4];
        }
      }
      return inverse;
    }
  }
}
