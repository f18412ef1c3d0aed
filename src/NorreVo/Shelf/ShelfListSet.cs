/*
 * Loads and saves the whole set of shelf groups as one UTF-8 XML list of ShelfList, written
 * without a byte order mark.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace NorreVo.Shelf
{
	public class ShelfListSet
	{

		public List<ShelfList> Groups { get; set; } = new List<ShelfList>();


		public bool Load(string filename)
		{
			try
			{
				using (StreamReader sr = new StreamReader(filename, new UTF8Encoding(false)))
				{
					XmlSerializer s = new XmlSerializer(typeof(List<ShelfList>));
					// If the file is missing or does not parse as a group list, the catch falls
					// back to ShelfList.LoadItems on the same file. Any entries it finds are
					// wrapped in one default-named group.
					this.Groups = (List<ShelfList>)s.Deserialize(sr);
				}
			}
			catch
			{
				ShelfList group = new ShelfList();
				group.LoadItems(filename);

				if (group.Items.Count > 0)
				{
					group.Name = "本棚グループ";
					this.Groups.Add(group);
				}
			}

			// Runs after both paths: drive labels are refreshed and entries without an ID get one.
			// Load returns true in every case.
			foreach (var group in this.Groups)
			{
				foreach (ShelfListItem item in group.Items)
				{
					item.CheckDrive();

					if (item.ID == System.Guid.Empty)
						item.ID = System.Guid.NewGuid();
				}
			}

			return true;
		}

		public bool Save(string filename)
		{
			// Copies the current file to ".bak", serializes to ".temp", then replaces the file
			// with the temp file. A failed write therefore leaves the previous file in place. Any
			// exception returns false.
			if (filename == null || filename == "")
				return false;

			try
			{
				// バックアップファイル
				string filename_bak = filename + ".bak";

				// 古いバックアップファイルを削除
				if (File.Exists(filename))
				{
					if (File.Exists(filename_bak))
						File.Delete(filename_bak);

					File.Copy(filename, filename_bak);
				}

				// テンポラリファイルに保存
				string filename_temp = filename + ".temp";
				using (StreamWriter sw = new StreamWriter(filename_temp, false, new UTF8Encoding(false)))
				{
					XmlSerializer s = new XmlSerializer(typeof(List<ShelfList>));
					s.Serialize(sw, this.Groups);
				}

				// 古いファイルを削除してテンポラリファイルを正式にする
				if (File.Exists(filename))
					File.Delete(filename);

				File.Move(filename_temp, filename);

				return true;
			}
			catch
			{
			}

			return false;
		}
	}
}
