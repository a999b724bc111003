/*
 * Holds a 41 by 25 grid of launcher angles sampled across the screen and turns a wished screen
 * destination into a launcher angle by blending the four grid points around it. Load fills the
 * grid from a content asset chosen by launcher setup. Paired setups share one asset, with columns
 * mirrored and angles negated or reflected. While the static generate flag is on, Update lets a
 * keyboard user move through the cells, record the first launcher's current angle into the
 * selected cell, and save or reload the grid as XML; Draw shows each cell as set or UNSET.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Intermediate;
using System.Xml;

namespace telvavo
{
  public class LauncherMouseIndirection
  {
    public const int x_sections = 41;
    public const int y_sections = 25;
    private const float x_coef = 0.025f;
    private const float y_coef = 0.041666668f;
    /// <summary>
    /// Marks a cell with no recorded angle. The constructor, Load and the L key reset cells to it,
    /// and FindAngleFromWishedDestination returns 0 when its result equals it.
    /// </summary>
    public const float UNSET = -5;
    /// <summary>
    /// Static, so it is shared by all instances; Update and Draw do nothing unless it is true, and
    /// the D key clears it.
    /// </summary>
    public static bool generate = false;
    /// <summary>
    /// Indexed [column, row]. Assets and XML files store the grid flattened with the column varying
    /// fastest, so cell (i, j) is element i + j * x_sections; for example (2, 1) is element 43.
    /// </summary>
    public float[,] angles = new float[x_sections,y_sections];
    /// <summary>
    /// Editing cursor used by Update and Draw, kept within 0..x_sections-1 and 0..y_sections-1.
    /// </summary>
    int cur_x = 0;
    int cur_y = 0;
    public LauncherMouseIndirection()
    {
      for( int i = 0; i < x_sections; i++ )
      {
        for( int j = 0; j < y_sections; j++ )
        {
          angles[i, j] = UNSET;
        }
      }
    }
    /// <summary>
    /// Replaces the whole grid from the asset for the given setup. Every cell is reset to UNSET
    /// first, so a setup the switch does not handle leaves the grid all UNSET. Column mirroring
    /// maps i to x_sections - 1 - i, so column 0 reads column 40.
    /// </summary>
    public void Load( swg12Shared.ELauncherSetup ls )
    {
      int i, j;
      for( i = 0; i < x_sections; i++ )
      {
        for( j = 0; j < y_sections; j++ )
        {
          angles[i, j] = UNSET;
        }
      }
      float[] rLaunchersAngles = new float[x_sections * y_sections];
      switch( ls )
      {
        case swg12Shared.ELauncherSetup.TOP_CENTER:
          rLaunchersAngles = velralix.fgGame.Get.Content.Load<float[]>( "lmi/anglesTOP_CENTER" );
          for( i = 0; i < x_sections; i++ )
          {
            for( j = 0; j < y_sections; j++ )
            {
              angles[i, j] = rLaunchersAngles[i + j * x_sections];
              if( angles[i, j] == UNSET )
              {
                // A cell stored as UNSET takes the negated angle stored for the horizontally
                // mirrored column in the same row, so one half of the grid can stand in for the
                // other.
                angles[i, j] = -rLaunchersAngles[x_sections - 1 - i + j * x_sections];
              }
            }
          }
          break;
        case swg12Shared.ELauncherSetup.MIDDLE_LEFT:
        case swg12Shared.ELauncherSetup.MIDDLE_RIGHT:
          rLaunchersAngles = velralix.fgGame.Get.Content.Load<float[]>( "lmi/anglesMIDDLE_RIGHT" );
          for( i = 0; i < x_sections; i++ )
          {
            for( j = 0; j < y_sections; j++ )
            {
              // MIDDLE_RIGHT reads the asset as stored. MIDDLE_LEFT reads the columns right
              // to left and reflects each angle as TwoPi minus the angle.
              angles[i, j] = rLaunchersAngles[( ls == swg12Shared.ELauncherSetup.MIDDLE_RIGHT ? i: x_sections - 1 - i) + j * x_sections];
              if( ls == swg12Shared.ELauncherSetup.MIDDLE_LEFT)
              {
                angles[i, j] = MathHelper.TwoPi - angles[i, j];
              }
            }
          }
          break;
        case swg12Shared.ELauncherSetup.BOTTOM_LEFT:
        case swg12Shared.ELauncherSetup.BOTTOM_RIGHT:
          rLaunchersAngles = velralix.fgGame.Get.Content.Load<float[]>( "lmi/anglesBOTTOM_LEFT" );
          for( i = 0; i < x_sections; i++ )
          {
            for( j = 0; j < y_sections; j++ )
            {
              // BOTTOM_LEFT reads the asset as stored. BOTTOM_RIGHT reads the columns mirrored
              // and negates each angle, as its limits are BOTTOM_LEFT's negated.
              angles[i, j] = rLaunchersAngles[( ls == swg12Shared.ELauncherSetup.BOTTOM_LEFT ? i : x_sections - 1 - i) + j * x_sections];
              if( ls == swg12Shared.ELauncherSetup.BOTTOM_RIGHT )
              {
                angles[i, j] = -angles[i, j];
              }
            }
          }
          break;
        case swg12Shared.ELauncherSetup.MULTI_2P_1:
        case swg12Shared.ELauncherSetup.MULTI_2P_2:
          rLaunchersAngles = velralix.fgGame.Get.Content.Load<float[]>( "lmi/anglesMULTI_2P_1" );
          for( i = 0; i < x_sections; i++ )
          {
            for( j = 0; j < y_sections; j++ )
            {
              angles[i, j] = rLaunchersAngles[( ls == swg12Shared.ELauncherSetup.MULTI_2P_1 ? i : x_sections - 1 - i) + j * x_sections];
              if( ls == swg12Shared.ELauncherSetup.MULTI_2P_2 )
              {
                angles[i, j] = -angles[i, j];
              }
            }
          }
          break;
        default:
          return;
      }


    }

    /// <summary>
    /// Editing mode only. Each key is tested separately, so several can act in one frame, but S
    /// takes precedence over L. The file name comes from the first launcher's setup and is resolved
    /// against the working directory.
    /// </summary>
    public void Update( float delta_time )
    {
      if( generate )
      {
        if( velralix.fgInput.Get.IsKeyPressed( Keys.Left ) )
        {
          if( cur_x - 1 >= 0 )
          {
            cur_x--;
          }
        }
        if( velralix.fgInput.Get.IsKeyPressed( Keys.Right ) )
        {
          if( cur_x + 1 < x_sections )
          {
            cur_x++;
          }
        }
        if( velralix.fgInput.Get.IsKeyPressed( Keys.Up ) )
        {
          if( cur_y - 1 >= 0 )
          {
            cur_y--;
          }
        }
        if( velralix.fgInput.Get.IsKeyPressed( Keys.Down ) )
        {
          if( cur_y + 1 < y_sections )
          {
            cur_y++;
          }
        }
        if( velralix.fgInput.Get.IsKeyPressed( Keys.Add ) )
        {
          angles[cur_x, cur_y] = GMGame.Get.Launchers.LaunchersList[0].Angle;
        }
        swg12Shared.ELauncherSetup ls = GMGame.Get.Launchers.LaunchersList[0].ELauncherSetup;
        String file_name = "angles" + ls +  ".xml";
        if( velralix.fgInput.Get.IsKeyPressed( Keys.S ) )
        {
          // Flattens the grid in the same layout Load reads.
          float[] rLaunchersAngles = new float[x_sections * y_sections];
          for( int i = 0; i < x_sections; i++ )
          {
            for( int j = 0; j < y_sections; j++ )
            {
              rLaunchersAngles[i + j * x_sections] = angles[i, j];
            }
          }
          XmlWriterSettings ss = new XmlWriterSettings();
          ss.Indent = true;
          using( XmlWriter writer = XmlWriter.Create( file_name, ss ) )
          {
            IntermediateSerializer.Serialize<float[]>( writer, rLaunchersAngles, null );
          }
        }
        else if( velralix.fgInput.Get.IsKeyPressed( Keys.L ) )
        {
          // The grid is cleared before the file check, so loading a missing file leaves every cell
          // UNSET.
          for( int i = 0; i < x_sections; i++ )
          {
            for( int j = 0; j < y_sections; j++ )
            {
              angles[i, j] = UNSET;
            }
          }
          if( File.Exists( file_name ) )
          {
            using( XmlReader reader = XmlReader.Create( file_name ) )
            {
              float[] rLaunchersAngles = new float[x_sections * y_sections];
              // The file must hold at least x_sections * y_sections values in the flattened
              // layout.
              rLaunchersAngles = IntermediateSerializer.Deserialize<float[]>( reader, null );
              for( int i = 0; i < x_sections; i++ )
              {
                for( int j = 0; j < y_sections; j++ )
                {
                  angles[i, j] = rLaunchersAngles[i + j * x_sections];
                }
              }
            }
          }
        }

        if( velralix.fgInput.Get.IsKeyPressed( Keys.D ) )
        {
          generate = false;
        }
      }
    }
    /// <summary>
    /// Draws one filled square per grid point inside a single TriangleList batch, which Begin and
    /// End must enclose: red for UNSET, green for a recorded angle.
    /// </summary>
    public void Draw()
    {
      if( generate )
      {
        velralix.fgDebug.Get.PrimitiveBatch.Begin( Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList );
        for( int i = 0; i < x_sections; i++ )
        {
          for( int j = 0; j < y_sections; j++ )
          {
            int size = 3;
            if( cur_x == i && cur_y == j )
            {
              size = 4 * 2 + 1;
            }
            // Each square is centred on its grid point by offsetting it by size and making it size
            // * 2 + 1 pixels wide: 7 pixels normally, 19 for the selected cell.
            Rectangle r = new Rectangle( (int)( i * x_coef * velralix.fgGame.ScreenWidth - size ), (int)( j * y_coef * velralix.fgGame.ScreenHeight - size ), size * 2 + 1, size * 2 + 1 );
            velralix.fgDebug.Get.DrawFillRectangle( r, angles[i, j] == UNSET ? Color.Red : Color.Green, true );
          }
        }
        velralix.fgDebug.Get.PrimitiveBatch.End();
        velralix.fgDebug.Get.DrawText( new Vector2( 1000, 20 ), "0: validate angle in this slot\n<-/-> : move selection" );
      }
    }
    /// <summary>
    /// Cell width and height divide the screen by the gaps between grid points, 40 across and 24
    /// down. On a 1280-pixel-wide screen x_cel is 32, so dest.X = 100 gives column 3 and blends
    /// columns 3 and 4.
    /// </summary>
    public float FindAngleFromWishedDestination( Vector2 dest )
    {
      float x_cel = (float)velralix.fgGame.ScreenWidth / ( x_sections - 1 );
      float y_cel = (float)velralix.fgGame.ScreenHeight / ( y_sections - 1 );
      int x = (int)(dest.X / x_cel);
      int y = (int)(dest.Y / y_cel);
      // Clamping to x_sections - 2 and y_sections - 2 keeps x + 1 and y + 1 inside the grid.
      // Destinations past the right or bottom edge use the last cell, and negative ones use the
      // first.
      x = velralix.fgMath.Clamp( x, 0, x_sections - 2 );
      y = velralix.fgMath.Clamp( y, 0, y_sections - 2 );
      float d0 = angles[x, y];
      float d1 = angles[x + 1, y];
      float d2 = angles[x, y + 1];
      float d3 = angles[x + 1, y + 1];
      // Blends along X on the top and bottom rows of the cell first, then along Y between those
      // two results.
      float dx0 = velralix.fgMath.Lerp( dest.X, x * x_cel, ( x + 1 ) * x_cel, d0, d1 );
      float dx1 = velralix.fgMath.Lerp( dest.X, x * x_cel, ( x + 1 ) * x_cel, d2, d3 );
      float dxy = velralix.fgMath.Lerp( dest.Y, y * y_cel, ( y + 1 ) * y_cel, dx0, dx1 );
      if( dxy == LauncherMouseIndirection.UNSET)
      {
        dxy = 0;
      }
      return dxy;
    }
  }
}
