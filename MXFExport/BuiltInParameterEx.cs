namespace MXFExport
{
  /// <summary>
  /// The host parameters the export reads, as numbers cast to BuiltInParameter.
  /// </summary>
  public static class BuiltInParameterEx
  {
    public const int SCHEDULE_BASE_LEVEL_PARAM = 1;
    public const int FUNCTION_PARAM = 2;
    public const int ALL_MODEL_FAMILY_WIDTH_PARAM = 3;
    public const int ALL_MODEL_FAMILY_HEIGHT_PARAM = 4;
    public const int ALL_MODEL_INSTANCE_WIDTH_PARAM = 5;
    public const int ALL_MODEL_INSTANCE_HEIGHT_PARAM = 6;
  }
}
