#!/usr/bin/env python3
"""Writes the small templates TemplateConverterTests reads (cut down from the PSD/IDML sample writers):
  template.psd   120x80 pt, 144 dpi, layers bottom first: "Paper <BG>" raster; group "Photo <PH><PAEC_f>"
                 { "Picture" raster 40x30 at (10,10), "Frame" shape, vector mask (5,5)-(55,45) };
                 group "Decor" { "Dot" raster 10x10 at (100,10) }; "Name <TACT_f><MAD_f>" point text
                 "Jane Doe" ArialMT 12 at (10,70); "Slogan <MAMH_f>" paragraph text "Hi there" 50x20 at (65,50);
                 "Stamp <FG><VNP>" raster 10x10 at (105,65).
  mono.psd       the same with "Name" in DejaVuSansMono (a font the machine holds).
  template.idml  one 200x100 pt page, no bleed/slug: TextFrame "Title" 120x30 at (10,10) "Hello IDML"
                 MinionPro 18, Rectangle "Photo" 40x40 at (150,50) holding image.png (8x8 px, scaled 5),
                 Rectangle "Logo <PH><MAR_f>" 20x20 at (10,60) holding image.png scaled 2.
  image.png      8x8 px RGB, 72 dpi (also the plain image template).
Usage: python3 make_templates.py [folder]
"""
import os, struct, sys, zipfile, zlib

S = 2  # 144 dpi: two pixels a point; the sizes below are in points
W, H = 120 * S, 80 * S
P = struct.pack


def pascal(s, pad):
    out = bytes([len(s)]) + s.encode('latin-1')
    return out + b'\0' * (-len(out) % pad)


def ustr(s):
    s += '\0'
    return P('>I', len(s)) + s.encode('utf-16-be')


def key(k):
    return P('>I', 0 if len(k) == 4 else len(k)) + k.encode('ascii')


def desc(cls, items):
    return ustr('') + key(cls) + P('>I', len(items)) + b''.join(key(k) + v for k, v in items)


def block(k, d):
    d += b'\0' * (len(d) % 2)
    return b'8BIM' + k.encode('ascii') + P('>I', len(d)) + d


def rle(plane, w, h):  # PackBits rows of one repeated byte each
    rows = []
    for y in range(h):
        row, out = plane[y * w:(y + 1) * w], b''
        for i in range(0, len(row), 128):
            n = len(row[i:i + 128])
            out += bytes([257 - n, row[i]]) if n > 1 else bytes([0, row[i]])
        rows.append(out)
    return P('>h', 1) + b''.join(P('>H', len(r)) for r in rows) + b''.join(rows)


def engine(text, font, size, box):
    s = lambda t: b'(\xfe\xff' + t.encode('utf-16-be').replace(b'\\', b'\\\\').replace(b'(', b'\\(').replace(b')', b'\\)') + b')'
    shape = b'/ShapeType 1 /BoxBounds [ 0.0 0.0 %.1f %.1f ]' % box if box else b'/ShapeType 0 /PointBase [ 0.0 0.0 ]'
    fonts = b'/FontSet [ << /Name ' + s(font) + b' /Script 0 /FontType 1 /Synthetic 0 >> ]'
    n = len(text) + 1
    return (b'<< /EngineDict << /Editor << /Text ' + s(text + '\r') + b' >> /ParagraphRun << /RunArray [ << /ParagraphSheet'
            b' << /DefaultStyleSheet 0 /Properties << /Justification 0 >> >> >> ] /RunLengthArray [ %d ] >>' % n +
            b' /StyleRun << /RunArray [ << /StyleSheet << /StyleSheetData << /Font 0 /FontSize %.1f /AutoLeading true'
            b' /FillColor << /Type 1 /Values [ 1.0 0.0 0.0 0.0 ] >> >> >> >> ] /RunLengthArray [ %d ] >>' % (size, n) +
            b' /Rendered << /Shapes << /Children [ << /ShapeType %d /Cookie << /Photoshop << ' % (1 if box else 0) + shape +
            b' >> >> >> ] >> >> >> /ResourceDict << ' + fonts + b' >> /DocumentResources << ' + fonts + b' >> >>')


def tysh(text, x, y, font, size, box=None):
    x, y, size, box = x * S, y * S, size * S, box and (box[0] * S, box[1] * S)
    r = (0.0, 0.0) + box if box else (0.0, -size, size * 0.5 * len(text), size * 0.25)
    bounds = b'Objc' + desc('bounds', [(k, b'UntF#Pnt' + P('>d', v)) for k, v in zip(('Left', 'Top ', 'Rght', 'Btom'), r)])
    text_desc = desc('TxLr', [('Txt ', b'TEXT' + ustr(text)), ('bounds', bounds), ('boundingBox', bounds),
                              ('EngineData', b'tdta' + P('>I', len(engine(text, font, size, box))) + engine(text, font, size, box))])
    return block('TySh', P('>h', 1) + P('>6d', 1, 0, 0, 1, x, y) + P('>hi', 50, 16) + text_desc
                 + P('>hi', 1, 16) + desc('warp', []) + P('>4i', 0, 0, 0, 0))


def vmsk(x0, y0, x1, y1):
    fx = lambda v: P('>i', int(round(v * (1 << 24))))
    recs = P('>h', 6) + b'\0' * 24 + P('>hh', 8, 0) + b'\0' * 22 + P('>hh', 0, 4) + b'\0' * 22
    for x, y in ((x0, y0), (x1, y0), (x1, y1), (x0, y1)):
        recs += P('>h', 1) + (fx(y * S / H) + fx(x * S / W)) * 3
    return block('vmsk', P('>ii', 3, 0) + recs)


def layer(name, rect=(0, 0, 0, 0), rgba=(0, 0, 0, 0), extra=b'', flags=8):
    t, l, b, r = (v * S for v in rect)
    w, h = r - l, b - t
    chans = [(c, rle(bytes([v]) * (w * h), w, h) if w else P('>h', 0)) for c, v in zip((-1, 0, 1, 2), (rgba[3],) + rgba[:3])]
    name_b = pascal(name, 4) + block('luni', P('>I', len(name)) + name.encode('utf-16-be')) + extra
    rec = P('>4ih', t, l, b, r, 4) + b''.join(P('>hI', c, len(d)) for c, d in chans) + b'8BIMnorm' + bytes([255, 0, flags, 0])
    return rec + P('>I', len(name_b) + 8) + P('>ii', 0, 0) + name_b, b''.join(d for _, d in chans)


def lsct(kind):
    return block('lsct', P('>i', kind) + (b'8BIMpass' if kind == 1 else b''))


def psd(name_font='ArialMT'):
    end = ('</Layer group>', (0, 0, 0, 0), (0, 0, 0, 0), lsct(3), 10)
    layers = [layer(*a) for a in [
        ('Paper <BG>', (0, 0, 80, 120), (230, 230, 230, 255)),
        end, ('Picture', (10, 10, 40, 50), (200, 0, 0, 255)),
        ('Frame', (5, 5, 45, 55), (0, 0, 255, 255), block('SoCo', P('>i', 16) + desc('null', [('Clr ', b'Objc' + desc('RGBC', [
            ('Rd  ', b'doub' + P('>d', 0)), ('Grn ', b'doub' + P('>d', 0)), ('Bl  ', b'doub' + P('>d', 255))]))])) + vmsk(5, 5, 55, 45)),
        ('Photo <PH><PAEC_f>', (0, 0, 0, 0), (0, 0, 0, 0), lsct(1)),
        end, ('Dot', (10, 100, 20, 110), (0, 128, 0, 255)), ('Decor', (0, 0, 0, 0), (0, 0, 0, 0), lsct(1)),
        ('Name <TACT_f><MAD_f>', (58, 10, 74, 60), (255, 0, 0, 255), tysh('Jane Doe', 10.0, 70.0, name_font, 12.0)),
        ('Slogan <MAMH_f>', (50, 65, 70, 115), (255, 0, 0, 255), tysh('Hi there', 65.0, 50.0, 'ArialMT', 8.0, (50.0, 20.0))),
        ('Stamp <FG><VNP>', (65, 105, 75, 115), (0, 0, 0, 255))]]
    info = P('>h', len(layers)) + b''.join(r for r, _ in layers) + b''.join(d for _, d in layers)
    info += b'\0' * (len(info) % 2)
    body = P('>I', len(info)) + info + P('>I', 0)
    res = b'8BIM' + P('>HHI', 0x03ED, 0, 16) + P('>IHHIHH', 72 * S << 16, 1, 1, 72 * S << 16, 1, 1)
    merged = rle(bytes([230]) * (W * H * 3), W, H * 3)
    return (b'8BPS' + P('>h', 1) + b'\0' * 6 + P('>hiihh', 3, H, W, 8, 3) + P('>I', 0) + P('>I', len(res)) + res
            + P('>I', len(body)) + body + merged)


def png(w, h):
    raw = b''.join(b'\0' + b''.join(bytes((x * 32, y * 32, 128)) for x in range(w)) for y in range(h))
    chunk = lambda t, d: P('>I', len(d)) + t + d + P('>I', zlib.crc32(t + d) & 0xffffffff)
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', P('>IIBBBBB', w, h, 8, 2, 0, 0, 0))
            + chunk(b'pHYs', P('>IIB', 2835, 2835, 1)) + chunk(b'IDAT', zlib.compress(raw)) + chunk(b'IEND', b''))


PKG = 'xmlns:idPkg="http://ns.adobe.com/AdobeInDesign/idml/1.0/packaging" DOMVersion="8.0"'
XML = '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>\n'


def rect(x, y, w, h):  # page (0,0) sits at spread (-100,-50)
    pts = ''.join('<PathPointType Anchor="{0} {1}" LeftDirection="{0} {1}" RightDirection="{0} {1}"/>'.format(a, b)
                  for a, b in ((0, 0), (0, h), (w, h), (w, 0)))
    return ('ItemTransform="1 0 0 1 %g %g"><Properties><PathGeometry><GeometryPathType PathOpen="false"><PathPointArray>%s'
            '</PathPointArray></GeometryPathType></PathGeometry></Properties>' % (x - 100, y - 50, pts))


IDML = {
    'designmap.xml': '<Document %s Self="d"><idPkg:Graphic src="Resources/Graphic.xml"/><idPkg:Fonts src="Resources/Fonts.xml"/>'
    '<idPkg:Styles src="Resources/Styles.xml"/><idPkg:Preferences src="Resources/Preferences.xml"/>'
    '<Layer Self="ua1" Name="Layer 1" Visible="true" Locked="false"/><idPkg:Spread src="Spreads/Spread_ub1.xml"/>'
    '<idPkg:Story src="Stories/Story_uc1.xml"/></Document>' % PKG,
    'Resources/Graphic.xml': '<idPkg:Graphic %s><Color Self="Color/Black" Model="Process" Space="CMYK" ColorValue="0 0 0 100" Name="Black"/>'
    '<Color Self="Color/Blue" Model="Process" Space="RGB" ColorValue="0 0 255" Name="Blue"/><Swatch Self="Swatch/None" Name="None"/></idPkg:Graphic>' % PKG,
    'Resources/Fonts.xml': '<idPkg:Fonts %s><FontFamily Self="di1" Name="Minion Pro"><Font Self="di1Font1" FontFamily="Minion Pro" '
    'Name="Minion Pro Regular" PostScriptName="MinionPro-Regular" FontStyleName="Regular"/></FontFamily></idPkg:Fonts>' % PKG,
    'Resources/Styles.xml': '<idPkg:Styles %s><RootCharacterStyleGroup Self="u7a"><CharacterStyle Self="CharacterStyle/$ID/[No character style]"/>'
    '</RootCharacterStyleGroup><RootParagraphStyleGroup Self="u79"><ParagraphStyle Self="ParagraphStyle/$ID/NormalParagraphStyle" '
    'PointSize="18" FillColor="Color/Blue" Justification="LeftAlign"><Properties><AppliedFont type="string">Minion Pro</AppliedFont>'
    '</Properties></ParagraphStyle></RootParagraphStyleGroup></idPkg:Styles>' % PKG,
    'Resources/Preferences.xml': '<idPkg:Preferences %s><DocumentPreference PageHeight="100" PageWidth="200" FacingPages="false"/>'
    '</idPkg:Preferences>' % PKG,
    'Spreads/Spread_ub1.xml': '<idPkg:Spread %s><Spread Self="ub1" PageCount="1" ItemTransform="1 0 0 1 0 0">'
    '<Page Self="ub2" Name="1" GeometricBounds="0 0 100 200" ItemTransform="1 0 0 1 -100 -50"/>'
    '<TextFrame Self="uc3" ParentStory="uc1" ContentType="TextType" ItemLayer="ua1" Name="Title" FillColor="Swatch/None" '
    'StrokeColor="Swatch/None" StrokeWeight="0" %s<TextFramePreference TextColumnCount="1"/></TextFrame>'
    '<Rectangle Self="uc4" ContentType="GraphicType" ItemLayer="ua1" Name="Photo" FillColor="Swatch/None" StrokeColor="Swatch/None" '
    'StrokeWeight="0" %s<Image Self="uc5" ItemTransform="5 0 0 5 0 0"><Properties><GraphicBounds Left="0" Top="0" Right="8" Bottom="8"/>'
    '</Properties><Link Self="uc6" LinkResourceURI="file:///C:/Links/image.png"/></Image></Rectangle>'
    '<Rectangle Self="uc7" ContentType="GraphicType" ItemLayer="ua1" Name="Logo &lt;PH&gt;&lt;MAR_f&gt;" FillColor="Swatch/None" '
    'StrokeColor="Swatch/None" StrokeWeight="0" %s<Image Self="uc8" ItemTransform="2 0 0 2 0 0"><Properties><GraphicBounds Left="0" '
    'Top="0" Right="8" Bottom="8"/></Properties><Link Self="uc9" LinkResourceURI="file:///C:/Links/image.png"/></Image></Rectangle>'
    '</Spread></idPkg:Spread>' % (PKG, rect(10, 10, 120, 30), rect(150, 50, 40, 40), rect(10, 60, 20, 20)),
    'Stories/Story_uc1.xml': '<idPkg:Story %s><Story Self="uc1"><ParagraphStyleRange AppliedParagraphStyle="ParagraphStyle/$ID/NormalParagraphStyle">'
    '<CharacterStyleRange AppliedCharacterStyle="CharacterStyle/$ID/[No character style]"><Content>Hello IDML</Content>'
    '</CharacterStyleRange></ParagraphStyleRange></Story></idPkg:Story>' % PKG,
}


def main():
    folder = sys.argv[1] if len(sys.argv) > 1 else os.path.dirname(os.path.abspath(__file__))
    with open(os.path.join(folder, 'template.psd'), 'wb') as f:
        f.write(psd())
    with open(os.path.join(folder, 'mono.psd'), 'wb') as f:
        f.write(psd('DejaVuSansMono'))
    with open(os.path.join(folder, 'image.png'), 'wb') as f:
        f.write(png(8, 8))
    with zipfile.ZipFile(os.path.join(folder, 'template.idml'), 'w') as z:
        z.writestr(zipfile.ZipInfo('mimetype'), 'application/vnd.adobe.indesign-idml-package')
        for name, text in IDML.items():
            z.writestr(name, XML + text, zipfile.ZIP_DEFLATED)


if __name__ == '__main__':
    main()
