using System;
using System.Collections.Generic;
using System.Text;

namespace Velmeren.DataAccess
{
  /// <summary>
  /// StringBuilder の SQLビルダ－拡張クラス
  /// </summary>
  [Serializable()]
  [System.Runtime.InteropServices.ComVisible(true)]
  public sealed class VelmerenSqlBiluder
  {
    /// <summary>
    /// SQL文字列
    /// </summary>
    private StringBuilder sql;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public VelmerenSqlBiluder()
    {
      sql = new StringBuilder();
    }

    /// <summary>
    /// このインスタンスの容量を取得または設定します。
    /// </summary>
    public Int32 Capacity
    {
      get
      {
        return sql.Capacity;
      }
      set
      {
        sql.Capacity = value;
      }
    }

    /// <summary>
    /// このインスタンス内の文字数を取得または設定します。
    /// </summary>
    public Int32 Length
    {
      get
      {
        return sql.Length;
      }
      set
      {
        sql.Length = value;
      }
    }

    /// <summary>
    /// このインスタンスの最大容量を取得します。
    /// </summary>
    public Int32 MaxCapacity
    {
      get
      {
        return sql.MaxCapacity;
      }
    }

    /// <summary>
    /// 指定した StringBuilder.Chars オブジェクトの位置にある文字を取得または設定します。
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public Char this[Int32 index]
    {
      get
      {
        return sql[index];
      }
      set
      {
        sql[index] = value;
      }
    }

    /// <summary>
    /// 現在の文字列にテキスト スポットを追加します。
    /// </summary>
    /// <param name="text">追加するテキスト スポットを追加オブジェクトにします。</param>
    /// <returns>戻り値:
    ///     この文字列が追加された後にこのインスタンスへの参照。</returns>
    [System.Security.SecuritySafeCritical]
    public VelmerenSqlBiluder Append(String text)
    {
      sql.Append(text);

      return this;
    }

    /// <summary>
    /// 現在の文字列にテキスト値を追加します。
    /// </summary>
    /// <param name="text">追加するテキスト</param>
    /// <param name="value">テキスト値</param>
    /// <returns>戻り値:
    ///     この文字列が追加された後にこのインスタンスへの参照。</returns>
    [System.Security.SecuritySafeCritical]
    public VelmerenSqlBiluder Append(String text, object value)
    {
      // The text is added only when the value is present, for example Append(" AND A = :A", name)
      // adds nothing for null, DBNull or "".
      if (!IsEmpty(value))
      {
        Append(text);
      }

      return this;
    }

    /// <summary>
    /// 現在の文字列にテキスト パラメータを追加します。
    /// </summary>
    /// <param name="text">追加するテキスト</param>
    /// <param name="parameter">パラメータ</param>
    /// <param name="key">パラメータキー</param>
    /// <param name="isNotEmpty">指定パラメータの存在かつ値がNULLではない時のみ</param>
    /// <returns>戻り値:
    ///     この文字列が追加された後にこのインスタンスへの参照。</returns>
    [System.Security.SecuritySafeCritical]
    public VelmerenSqlBiluder Append(String text, Dictionary<string, object> parameter, string key, bool isNotEmpty = true)
    {
      // A missing key adds nothing. With isNotEmpty true (the default), a present key also needs a
      // non-empty value; with false, the key being present is enough, even if its value is null. A
      // null dictionary throws.
      if (parameter.ContainsKey(key))
      {
        if (!isNotEmpty || (isNotEmpty && !IsEmpty(parameter[key])))
        {
          Append(text);
        }
      }

      return this;
    }

    /// <summary>
    /// このインスタンスに規定の行末文字列を追加します。
    /// </summary>
    /// <returns>戻り値:
    ///     このインスタンスへの参照。</returns>
    [System.Runtime.InteropServices.ComVisible(false)]
    public VelmerenSqlBiluder AppendLine()
    {
      sql.AppendLine();

      return this;
    }

    /// <summary>
    /// 指定した文字列のコピーにその後に規定の行末文字列を追加した内容を、この StringBuilder
    /// の末尾に追加します。
    /// </summary>
    /// <param name="text">追加するテキスト</param>
    /// <returns>戻り値:
    ///     このインスタンスへの参照。</returns>
    [System.Runtime.InteropServices.ComVisible(false)]
    public VelmerenSqlBiluder AppendLine(String text)
    {
      sql.AppendLine(text);

      return this;
    }

    /// <summary>
    /// 現在の文字列にテキスト値の後に規定の行末を追加します。
    /// </summary>
    /// <param name="text">追加するテキスト</param>
    /// <param name="value">テキスト値</param>
    /// <returns>戻り値:
    ///     この文字列が追加された後にこのインスタンスへの参照。</returns>
    [System.Runtime.InteropServices.ComVisible(false)]
    public VelmerenSqlBiluder AppendLine(String text, object value)
    {
      if (!IsEmpty(value))
      {
        AppendLine(text);
      }

      return this;
    }

    /// <summary>
    /// 現在の文字列にテキスト パラメータの後に規定の行末を追加します。
    /// </summary>
    /// <param name="text">追加するテキスト</param>
    /// <param name="parameter">パラメータ</param>
    /// <param name="key">パラメータキー</param>
    /// <param name="isNotEmpty">指定パラメータの存在かつ値がNULLではない時のみ</param>
    /// <returns>
    ///     この文字列が追加された後にこのインスタンスへの参照。
    /// </returns>
    [System.Runtime.InteropServices.ComVisible(false)]
    public VelmerenSqlBiluder AppendLine(String text, Dictionary<string, object> parameter, string key, bool isNotEmpty = true)
    {
      // The rule is the same as the Dictionary Append overload, with a line end added after the
      // text.
      if (parameter.ContainsKey(key))
      {
        if (!isNotEmpty || (isNotEmpty && !IsEmpty(parameter[key])))
        {
          AppendLine(text);
        }
      }

      return this;
    }

    /// <summary>
    /// 現在の文字列内の指定した位置にテキスト内容を追加します。
    /// </summary>
    /// <param name="index">挿入を開始する sql での 0 から始まるインデックス位置。</param>
    /// <param name="text">挿入するテキスト。</param>
    /// <returns>戻り値:
    ///     文字列が追加された後にこのインスタンスへ参照します。</returns>
    [System.Security.SecuritySafeCritical]
    public VelmerenSqlBiluder Insert(Int32 index, String text)
    {
      sql.Insert(index, text);

      return this;
    }

    /// <summary>
    /// 現在の文字列内の指定した位置にテキスト値を追加します。
    /// </summary>
    /// <param name="index">挿入を開始する sql での 0 から始まるインデックス位置。</param>
    /// <param name="text">挿入するテキスト。</param>
    /// <param name="value">テキスト値</param>
    /// <returns>戻り値:
    ///     この文字列が追加された後にこのインスタンスへの参照。</returns>
    [System.Security.SecuritySafeCritical]
    public VelmerenSqlBiluder Insert(Int32 index, String text, object value)
    {
      if (!IsEmpty(value))
      {
        Insert(index, text);
      }

      return this;
    }

    /// <summary>
    /// 現在の文字列内の指定した位置にテキスト パラメータを追加します。
    /// </summary>
    /// <param name="index">挿入を開始する sql での 0 から始まるインデックス位置。</param>
    /// <param name="text">挿入するテキスト。</param>
    /// <param name="parameter">パラメータ</param>
    /// <param name="key">パラメータキー</param>
    /// <param name="isNotEmpty">指定パラメータの存在かつ値がNULLではない時のみ</param>
    /// <returns>戻り値:
    ///     この文字列が追加された後にこのインスタンスへの参照。</returns>
    [System.Security.SecuritySafeCritical]
    public VelmerenSqlBiluder Insert(Int32 index, String text, Dictionary<string, object> parameter, string key, bool isNotEmpty = true)
    {
      // The rule is the same as the Dictionary Append overload. The index must lie within 0 and
      // Length, or StringBuilder throws.
      if (parameter.ContainsKey(key))
      {
        if (!isNotEmpty || (isNotEmpty && !IsEmpty(parameter[key])))
        {
          Insert(index, text);
        }
      }

      return this;
    }

    /// <summary>
    /// このインスタンスから、指定した文字位置から指定した文字数を削除します。
    /// </summary>
    /// <param name="index">削除を開始する 0 から始まるインデックス位置</param>
    /// <param name="length">削除する文字数</param>
    /// <returns></returns>
    [System.Security.SecuritySafeCritical]
    public VelmerenSqlBiluder Remove(int index, int length)
    {
      sql.Remove(index, length);

      return this;
    }

    /// <summary>
    /// このインスタンスからすべての文字を削除します。
    /// </summary>
    /// <returns></returns>
    public VelmerenSqlBiluder Clear()
    {
      sql.Clear();

      return this;
    }

    /// <summary>
    /// このインスタンスの値を文字列に変換します。
    /// </summary>
    /// <returns>戻り値:
    ///     このインスタンスと同じ文字列。</returns>
    [System.Security.SecuritySafeCritical]
    public override string ToString()
    {
      return sql.ToString();
    }

    /// <summary>
    /// このインスタンスの部分文字列を返します。
    /// </summary>
    /// <param name="startIndex">このインスタンス内の部分文字列の開始インデックス</param>
    /// <param name="length">部分文字列の長さ</param>
    /// <returns>戻り値:
    ///     startIndex から始まる指定した長さの部分文字列。</returns>
    [System.Security.SecuritySafeCritical]
    public string ToString(int startIndex, int length)
    {
      return sql.ToString(startIndex, length);
    }

    /// <summary>
    /// Empty means null, DBNull, or a value whose ToString gives "". Zero, false and whitespace
    /// count as present, because only their string form is checked.
    /// </summary>
    private bool IsEmpty(object value)
    {
      return value == null || // NULL
             Convert.IsDBNull(value) || // DBNull
             string.IsNullOrEmpty(value.ToString()); // 空
    }
  }
}
