/*
 * Base Fluent map for IEntity types that sets the table name and maps EntityId as the primary key.
 * EntityId is reached through IEntity by an expression tree, and the key column is named
 * "<pkFieldName or tableName>_id", with the name part passed through GetDbName. An empty tableName
 * leaves both table and key unmapped.
 */
using System;
using System.Linq.Expressions;
using ASP.Deperson.Logic.DomainModel;
using FluentNHibernate.Mapping;

namespace ASP.Deperson.Logic.DataAccess.Mappings
{
	public class EntityBaseMap<T> : ClassMap<T>
		where T : IEntity
	{
		public EntityBaseMap(string tableName, string pkFieldName = null)
		{
			if (!string.IsNullOrEmpty(tableName))
			{
				Table(tableName.GetDbName());

				var x = Expression.Parameter(typeof(T), "x");

				Id(Expression.Lambda<Func<T, object>>(
						Expression.Convert(
							Expression.Property(
								Expression.Convert(x, typeof(IEntity)), 
								typeof(IEntity).GetMethod("get_EntityId")
								), 
							typeof(object)
							),
						x
						), 
					$"{(pkFieldName ?? tableName).GetDbName()}_id")
					.GeneratedBy.Sequence($"{tableName}_seq".GetDbName())
					.Not.Nullable()
					.GeneratedBy.Identity();
			}
		}
	}
}
