/*
 * Defines the enumerations whose integer values cross into GpsLibCE. Grid and Datum travel through
 * Position's Int16 properties, and DistanceMethod through the Int32 method argument of Distance,
 * Bearing and Move. The numbers themselves are what reach native code, so changing a member's
 * value changes the native option selected.
 */
namespace GpsToolsNET
{
   public enum Grid
   {
      /// <summary>
      /// Grid is the only enumeration here with a member valued 0. For Datum, Algorithm and
      /// DistanceMethod, a default value of 0 has no name.
      /// </summary>
      NO_GRID = 0,
      UTM_NORTH = 1,
      UTM_SOUTH = 2,
      BRITISH_GRID = 3,
      IRISH_GRID = 4,
      IRISH_GRID_ITM = 5,
      SWEDISH_GRID = 6,
      SWISS_GRID = 7,
      SWISS_GRID_LV95 = 8,
      FINNISH_GRID_ZONE_1 = 9,
      FINNISH_GRID_ZONE_2 = 10,
      FINNISH_GRID_ZONE_3 = 11,
      FINNISH_GRID_ZONE_4 = 12,
      UTM_ETRS_89 = 13,
      LUXEMBOURG_GRID = 14,
      UTM_AMG_84 = 15,
      UTM_MGA_94 = 16,
      AUSTRIAN_GRID_M28 = 17,
      AUSTRIAN_GRID_M31 = 18,
      AUSTRIAN_GRID_M34 = 19,
      NZTM = 20,
      NZMG = 21,
      BELGIUM_GRID = 22,
      FRENCH_GRID_ZONE_1 = 23,
      FRENCH_GRID_ZONE_2 = 24,
      FRENCH_GRID_ZONE_3 = 25,
      FRENCH_GRID_ZONE_4 = 26,
      FRENCH_GRID_RGF_93 = 27,
      UTM_ED_50 = 28,
      DHDN = 29,
      SPCS_27 = 30,
      SPCS_83 = 31,
      UTM_NAD_27 = 32,
      UTM_NAD_83 = 33,
      DUTCH_GRID = 34,
      ITALIAN_GRID_ZONE_1 = 35,
      ITALIAN_GRID_ZONE_2 = 36,
      NORWEGIAN_GRID_ZONE_1 = 37,
      NORWEGIAN_GRID_ZONE_2 = 38,
      NORWEGIAN_GRID_ZONE_3 = 39,
      NORWEGIAN_GRID_ZONE_4 = 40,
      NORWEGIAN_GRID_ZONE_5 = 41,
      NORWEGIAN_GRID_ZONE_6 = 42,
      NORWEGIAN_GRID_ZONE_7 = 43,
      NORWEGIAN_GRID_ZONE_8 = 44,
      FRENCH_GRID_ZONE_2_ETENDU = 45,
      FRENCH_GRID_GRAND_CHAMP = 46,
      UTM_ED_50_DENMARK = 47,
      SYSTEM_34 = 48,
      SYSTEM_45 = 49,
      SWEDEN_LINKOPING = 50,
      SWEDISH_GRID_5gonV = 51,
      CUSTOM_GRID = 52,
      JTSK_GRID = 53
   }

   public enum Algorithm
   {
      GAUSS = 1,
      OBLIQUE_MERCATOR = 2,
      TRANSVERSE_MERCATOR = 3,
      NZMG_ALGORITHM = 4,
      LAMBERT_2SP = 5,
      /// <summary>
      /// No member has the value 6, so the numbering goes from 5 straight to 7.
      /// </summary>
      LAMBERT_1SP = 7,
      STEREOGRAPHIC = 8,
      SYSTEM_34_JYLLAND = 9,
      SYSTEM_45_BORNHOLM = 10,
      SYSTEM_34_SJAELLAND = 11,
      JTSK_PROJECTION = 12
   }

   public enum Datum
   {
      /// <summary>
      /// Datum numbering starts at 1, and Position.Datum casts the native Int16 to this type
      /// without a range check.
      /// </summary>
      WGS_84 = 1,
      ETRS_89 = 2,
      OSGB_36 = 3,
      CH_1903_PLUS = 4,
      RT_90 = 5,
      IRELAND_65 = 6,
      FINLAND_HAYFORD = 7,
      LUREF = 8,
      WGS_72 = 9,
      AGD_84 = 10,
      GDA_94 = 11,
      MGI = 12,
      NZGD_49 = 13,
      NZGD_2000 = 14,
      NTF = 15,
      BD_72 = 16,
      ED_50 = 17,
      DHDN_RAUENBERG = 18,
      NAD_83 = 19,
      NAD_27_US_ALASKA = 20,
      NAD_27_US_EAST = 21,
      NAD_27_US_CONUS = 22,
      NAD_27_US_WEST = 23,
      AMERSFOORT = 24,
      ROME_40 = 25,
      NGO_48 = 26,
      ED_50_DENMARK = 27,
      CUSTOM_DATUM = 28,
      JTSK_DATUM = 29
   }

   /// <summary>
   /// Position's Distance, Bearing and Move cast these members to Int32; their Int32 overloads also
   /// accept numbers with no name here.
   /// </summary>
   public enum DistanceMethod
   {
      /// <summary>
      /// Calculate with Great Circle method
      /// </summary>
      GREAT_CIRCLE_DISTANCE = 1,
      /// <summary>
      /// Calculate with Great Circle method with angles stated in radians 
      /// </summary>
      GREAT_CIRCLE_DISTANCE_RADIANS = 2,
      /// <summary>
      /// Calculate with Pythagoras method
      /// </summary>
      PYTHAGORAS = 3,
   }
}
