namespace GpsToolsNET
{
   /// <summary>
   /// Handler signatures; each handler receives the wrapper object for its event.
   /// </summary>
   public delegate void Generic(NmeaSentence objSentence);
   public delegate void OnGpsFix(GpsFix objGpsFix);
   public delegate void OnComStatus(ComStatus objComStatus);
   public delegate void OnQuality(Quality objQuality);
   public delegate void OnSatellites(Satellites objSatellites);
   public delegate void OnMovement(Movement objMovement);    
}
