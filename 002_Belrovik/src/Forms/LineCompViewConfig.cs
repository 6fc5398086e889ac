namespace Belrovik.Forms {
	/// <summary>LineCompViewの設定</summary>
	public class LineCompViewConfig {
    /// <summary>消失点同士の垂直距離</summary>
    public int LineSpaceHeight;
    /// <summary>消失点同士の水平距離</summary>
    public int Padding_X;
    /// <summary>消失点と上端の距離</summary>
    public int Padding_Top;
    /// <summary>消失点と下端の距離</summary>
    public int Padding_Bottom;
    /// <summary>上下の空白</summary>
    public int Margin;
    
    /// <summary>クローンを作る</summary>
    /// <returns>複製した設定</returns>
    public LineCompViewConfig Clone() {return (LineCompViewConfig)MemberwiseClone();}
  }
}
