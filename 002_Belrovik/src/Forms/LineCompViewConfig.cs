namespace Belrovik.Forms {
	/// <summary>LineCompViewの設定</summary>
	public class LineCompViewConfig {
    /// <summary>消失点同士の垂直距離</summary>
    public int LineSpaceHeight = 18;
    /// <summary>消失点同士の水平距離</summary>
    public int Padding_X = 4;
    /// <summary>消失点と上端の距離</summary>
    public int Padding_Top = 2;
    /// <summary>消失点と下端の距離</summary>
    public int Padding_Bottom = 2;
    /// <summary>上下の空白</summary>
    public int Margin = 2;
    
    /// <summary>クローンを作る</summary>
    /// <returns>複製した設定</returns>
    public LineCompViewConfig Clone() {return (LineCompViewConfig)MemberwiseClone();}
  }
}
