-- The Metadata service's tables, in their plainest working form, with a few sample fields.
-- Drops and recreates everything: loading it resets the database.

drop view if exists vLegacyTranslatDDFValidation;
drop table if exists LegacyTranslatDDF, UIMetadataValidation, UIMetadata, UIMetadataVersion;

create table UIMetadataVersion
(
  UIMetadataVersionId int primary key,
  VersionCount int not null
);

insert into UIMetadataVersion (UIMetadataVersionId, VersionCount) values (1, 1);

create table UIMetadata
(
  UIMetadataId int primary key,
  AccessibleNameKey varchar(100),
  AccessibleDefaultActionDescriptionKey varchar(100),
  LabelKey varchar(100),
  HelpKey varchar(100),
  TooltipKey varchar(100),
  MaskKey varchar(100),
  DefaultValue varchar(255),
  MaxFieldLength int,
  MaintainInCache boolean not null default true,
  MaxFieldCapacity int,
  ValidationDataType varchar(20) not null
);

create table UIMetadataValidation
(
  UIMetadataId int not null references UIMetadata,
  ValidationType varchar(50) not null,
  Value varchar(255)
);

-- The fields that the legacy translat.txt and trackit.ddf also hold, by their column there.
create table LegacyTranslatDDF
(
  UIFieldID int primary key references UIMetadata,
  ColumnName varchar(100) not null,
  en varchar(255),
  fr varchar(255),
  pt varchar(255),
  de varchar(255),
  es varchar(255),
  CustomLanguage1Value varchar(255)
);

create view vLegacyTranslatDDFValidation as
select l.UIFieldID, l.ColumnName, l.en, l.fr, l.pt, l.de, l.es, l.CustomLanguage1Value,
  m.DefaultValue, m.MaxFieldCapacity, m.MaxFieldLength,
  (select v.Value from UIMetadataValidation v where v.UIMetadataId = m.UIMetadataId and v.ValidationType = 'RangeMin' limit 1) as RangeMin,
  (select v.Value from UIMetadataValidation v where v.UIMetadataId = m.UIMetadataId and v.ValidationType = 'RangeMax' limit 1) as RangeMax,
  case when exists (select 1 from UIMetadataValidation v where v.UIMetadataId = m.UIMetadataId and v.ValidationType = 'Required') then 1 else 0 end as Required
from LegacyTranslatDDF l
join UIMetadata m on m.UIMetadataId = l.UIFieldID;

insert into UIMetadata values
  (1, 'Priority.Name', 'Priority.Action', 'Priority.Label', 'Priority.Help', 'Priority.Tooltip', '', '3', 1, true, 1, 'Integer'),
  (2, 'Summary.Name', 'Summary.Action', 'Summary.Label', 'Summary.Help', 'Summary.Tooltip', '', '', 80, true, 80, 'String'),
  (3, 'DueDate.Name', 'DueDate.Action', 'DueDate.Label', 'DueDate.Help', 'DueDate.Tooltip', 'yyyy-MM-dd', '', 10, true, 10, 'Date'),
  (4, 'Archive.Name', 'Archive.Action', 'Archive.Label', 'Archive.Help', 'Archive.Tooltip', '', 'false', 5, false, 5, 'Boolean');

insert into UIMetadataValidation values
  (1, 'Required', 'true'),
  (1, 'RangeMin', '1'),
  (1, 'RangeMax', '5'),
  (2, 'Required', 'true');

insert into LegacyTranslatDDF values
  (1, 'PRIORITY', 'Priority', 'Priorité', 'Prioridade', 'Priorität', 'Prioridad', 'Undefined'),
  (2, 'SUMMARY', 'Summary', 'Résumé', 'Resumo', 'Zusammenfassung', 'Resumen', 'Undefined');
